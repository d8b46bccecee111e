using UnityEngine;

namespace ZalraTia {
    public interface IMergeItem {
        Transform Ghost { get; }
        bool IsActivated { get; set; }
        Transform Transform { get; }
        int Level { get; }
        SlotInfo Slot { get; set; }

        void OnStartDragging();
        void OnStopDragging();
        void ProcessDragging(Vector3 point, Transform container);
        bool ReadyToBeMerged();
        void StartMergeAnimation();
        void FinishMergeAnimation();
    }
}
