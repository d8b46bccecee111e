namespace ZalraTia {
    public interface IMergerListener {
        void OnItemReturnedToSlot(IMergeItem item);
        void OnItemActivated(IMergeItem item, out bool success);
        bool CanSell(IMergeItem item);
        void SellItem(IMergeItem item);
        void Unlock(IMergeItem item);
        void OnItemSlotChanged(IMergeItem item, SlotInfo oldSlot, SlotInfo newSlot);
        void OnItemsMerged(IMergeItem a, IMergeItem b);
    }
}
