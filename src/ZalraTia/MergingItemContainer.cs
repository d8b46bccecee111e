/*
 * Holds one merge item on a GameObject, moves it toward its assigned slot each frame unless it is
 * being dragged, and reveals the item's ghost once it has settled. SetUp parents an item under the
 * container and hides its ghost. Process is called repeatedly with a speed and eases the container
 * toward Slot.Pivot. Release detaches the item, deactivates the container and clears the slot's
 * level text so the container can be reused.
 */
using System;
using UnityEngine;

namespace ZalraTia
{
    public class MergingItemContainer : MonoBehaviour
    {
        public IMergeItem Item { get; private set; }

        public bool IsDragging { get; set; }

        public Slot Slot { get; set; }

        public bool Locked { get; set; }

        /// <summary>
        /// Caches base.transform on first use, so reads made before Init still work.
        /// </summary>
        public Transform transform
        {
            get
            {
                if (!_cached)
                {
                    CacheComponents();
                }

                return _cachedTransform;
            }
        }

        /// <summary>
        /// Marked NonSerialized so the cache flag is not saved and starts false on load.
        /// </summary>
        [NonSerialized] private bool _cached;

        private Transform _cachedTransform;

        private bool _ghostActivated;

        private void CacheComponents() {
            _cachedTransform = base.transform;

            _cached = true;
        }

        public void Init()
        {
            CacheComponents();
        }

        public void StartDragging()
        {
            IsDragging = true;
            // Requires an item already assigned by SetUp.
            Item.OnStartDragging();
        }

        public void StopDragging()
        {
            IsDragging = false;
            Item?.OnStopDragging();
        }

        public void Release()
        {
            IsDragging = false;

            Item?.Transform.SetParent(null);
            gameObject.SetActive(false);
            Item?.Ghost.gameObject.SetActive(false);
            // Order matters: the item's transform and ghost are reached through Item before it is
            // cleared.
            Item = null;

            _ghostActivated = false;

            if (Slot)
            {
                Slot.EnableLevelText(false);
            }
        }

        public void SetUp(IMergeItem item)
        {
            Item = item;
            // The item is reparented so it moves with the container; both scales are reset to one
            // and the item is centred.
            item.Transform.SetParent(transform);
            transform.localScale = Vector3.one;
            Item.Transform.localScale = Vector3.one;
            item.Transform.localPosition = Vector3.zero;

            item.Ghost.gameObject.SetActive(false);
            _ghostActivated = false;
        }

        public void Process(float moveSpeed, MergeController controller)
        {
            if (IsDragging || !Slot)
            {
                return;
            }

            if (moveSpeed > 0)
            {
                // Covers a fraction of the remaining distance each frame: at 60 fps with moveSpeed
                // 10, about one sixth.
                transform.position = Vector3.Lerp(transform.position, Slot.Pivot, Time.deltaTime * moveSpeed);
            }
            else
            {
                transform.position = Slot.Pivot;
            }

            // The ghost is shown at most once per SetUp, and only for an activated item within 0.1
            // units of the pivot.
            if (!_ghostActivated && Item.IsActivated)
            {
                if (Vector2.Distance(transform.position, Slot.Pivot) < 0.1f)
                {
                    _ghostActivated = true;
                    Item.Ghost.gameObject.SetActive(true);
                }
            }
        }
    }
}
