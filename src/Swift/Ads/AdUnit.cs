/*
 * One configured ad: its type and the network unit Id.
 */
namespace Swift.Ads
{
    using System;

    [Serializable]
    public class AdUnit
    {
        public AdType Type;
        public string Id;
    }
}
