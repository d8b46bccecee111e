namespace ZalraTia {
    public interface IMergingItemsFactory {
        IMergeItem Create(int level, SlotInfo slot);
    }
}
