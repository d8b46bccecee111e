using Xunit;

// The engine stand-in is one global player loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
