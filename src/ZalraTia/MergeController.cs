/*
 * Runs a merge board on which pooled item containers sit in slots and are dragged by mouse in the
 * editor or by touch on devices. Init must run first: it collects the child slots, numbers them
 * and fills the container pool. Each frame Update moves every active container, follows the
 * pointer while an item is dragged and, on release, chooses in order among activating, selling,
 * placing, swapping or merging. A merge runs as a coroutine that marks the slots involved as
 * Occupied. It then releases both containers and asks the factory for an item one level higher.
 * The listener is told of every slot change, activation, sale, unlock and merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using UnityEngine;

namespace ZalraTia
{
    /// <summary>
    /// Identifies a slot by Index alone: Equals, == and the hash all use only Index, so two
    /// SlotInfo values with the same Index are interchangeable as dictionary keys and in
    /// comparisons.
    /// </summary>
    [Serializable]
    public struct SlotInfo
    {
        public int Index;

        public bool Equals(SlotInfo other)
        {
            return Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is SlotInfo && Equals((SlotInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash depends only on Index, which keeps it consistent with Equals.
                return (397 ^ Index);
            }
        }

        public static bool operator ==(SlotInfo a, SlotInfo b)
        {
            return a.Index == b.Index;
        }

        public static bool operator !=(SlotInfo a, SlotInfo b)
        {
            return !(a == b);
        }

        public SlotInfo(int index)
        {
            Index = index;
        }
    }

    public class MergeController : MonoBehaviour
    {
        /// <summary>
        /// Sets the starting capacity of the lists and the size of the shared collider buffer; the
        /// number of slots comes from the child hierarchy, not from this constant.
        /// </summary>
        public const int CAPACITY = 24;

        /// <summary>
        /// Set lazily by Instance or by Init, and cleared in OnDestroy only when it points at this
        /// object.
        /// </summary>
        private static MergeController _instance;

        [SerializeField] private float _itemsMoveLerpSpeed = 5;
        /// <summary>
        /// Half of this width is the sideways offset the two merging items move apart to before
        /// they meet at the slot pivot.
        /// </summary>
        [SerializeField] private float _slotWidth = 1f;
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private MergingItemContainer _mergingItemContainerPrefab;
        [SerializeField] private AnimationCurve _mergeInCurve;
        [SerializeField] private AnimationCurve _mergeOutCurve;
        [SerializeField] private AnimationCurve _createBounceCurve;
        [SerializeField] private Collider2D _activatorDropTrigger;
        public Collider2D BuyButton;
        [SerializeField] private Collider2D _sellButton;
        [SerializeField] private GameObject _sellActiveIcon;
        public bool CanBuySuggested = true;

        [SerializeField] private Effect _mergeEffect;
        [SerializeField] private AudioClip[] _mergeSounds;
        /// <summary>
        /// Holds the current merge sound so that a new merge can stop it before playing another.
        /// </summary>
        private AudioSource _audioSource;
        
        private readonly List<Slot> _slots = new List<Slot>(CAPACITY);
        private readonly List<MergingItemContainer> _itemContainers = new List<MergingItemContainer>(CAPACITY);
        /// <summary>
        /// Pool bookkeeping: _itemContainers holds every container ever created, and an inactive
        /// GameObject marks a free one; _activeContainers holds those in use, which are the only
        /// ones Update processes and GetContainer searches.
        /// </summary>
        private readonly List<MergingItemContainer> _activeContainers = new List<MergingItemContainer>(CAPACITY);

        /// <summary>
        /// Shared by all three overlap queries; each call consumes its results before the next call
        /// overwrites them, and hits beyond CAPACITY are not reported.
        /// </summary>
        private readonly Collider2D[] _colliderBuffer = new Collider2D[CAPACITY];

        private IMergingItemsFactory _itemsFactory;
        private IMergerListener _listener;
        private Camera _cam;

        private MergingItemContainer _draggingContainer;

        private int _maxLevel;
        /// <summary>
        /// Finger id recorded at touch-down and later used to read the touch whose release ends the
        /// drag.
        /// </summary>
        private int _draggingFingerId;
        /// <summary>
        /// Last screen point used on a device, reused as the pointer position in frames with no
        /// touch.
        /// </summary>
        private Vector2 _prevScreenTouch;

        private Slot _lastOverlappingSlot;
        public event Action<IMergeItem> OnItemsMerged;
        public event Action<IMergeItem> OnItemActivated;

        public static MergeController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<MergeController>();
                }

                return _instance;
            }
        }

        public List<Slot> Slots => _slots;
        public bool CanDrag { get; set; }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// The Slot component list is refilled from the children in hierarchy order, and Index is
        /// numbered 0, 1, 2… in that order. With 24 slots this creates 26 pooled containers.
        /// Deactivating the prefab first makes every clone start inactive, which FillContainer
        /// reads as free.
        /// </summary>
        public void Init(IMergingItemsFactory factory, IMergerListener listener, int maxLevel)
        {
            _maxLevel = maxLevel;
            _listener = listener;
            _itemsFactory = factory;
            _cam = Camera.main;

            if (_instance == null)
            {
                _instance = this;
            }

            _mergingItemContainerPrefab.gameObject.SetActive(false);

            GetComponentsInChildren(_slots);

            int i = 0;
            foreach (Slot slot in _slots)
            {
                slot.Init();
                slot.Info.Index = i++;
            }

            _itemContainers.Clear();

            for (int j = 0; j < _slots.Count + 2; j++)
            {
                CreateContainer();
            }

            BuyButton.gameObject.SetActive(true);
            _sellButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing while CanBuySuggested is false; otherwise the purchase itself is handled by
        /// AircraftController.
        /// </summary>
        public void OnBuyClick()
        {
            if (!CanBuySuggested)
            {
                return;
            }

            AircraftController.Instance.BuySuggestedAircraft();
        }

        /// <summary>
        /// New containers are parented under Cam.Transform and left inactive, so they count as free
        /// in the pool until FillContainer takes them.
        /// </summary>
        private MergingItemContainer CreateContainer()
        {
            MergingItemContainer container = Instantiate(_mergingItemContainerPrefab);
            container.Init();
            container.transform.SetParent(Cam.Transform);
            container.gameObject.SetActive(false);
            _itemContainers.Add(container);
            return container;
        }

        /// <summary>
        /// Linear search of the active containers by item reference; returns null when the item has
        /// no container on the board.
        /// </summary>
        public MergingItemContainer GetContainer(IMergeItem item)
        {
            MergingItemContainer container = null;

            foreach (MergingItemContainer c in _activeContainers)
            {
                if (c.Item == item)
                {
                    container = c;
                    break;
                }
            }

            return container;
        }

        public void ReturnItemBackToSlot(IMergeItem item)
        {
            MergingItemContainer container = GetContainer(item);

            if (container != null)
            {
                ReturnItemBackToSlot(container);
            }
        }

        /// <summary>
        /// The item is detached and reattached so that the container moves to the item's current
        /// world position while the item keeps its place on screen. Clears the activated and
        /// dragging flags and hides the ghost.
        /// </summary>
        public void ReturnItemBackToSlot(MergingItemContainer container)
        {
            _listener.OnItemReturnedToSlot(container.Item);
            container.Item.IsActivated = false;
            container.IsDragging = false;
            container.Item.Transform.SetParent(null);
            container.transform.position = container.Item.Transform.position;
            container.Item.Transform.SetParent(container.transform);
            container.Item.Ghost.gameObject.SetActive(false);
        }

        public void StartDraggingContainer(IMergeItem item)
        {
            MergingItemContainer container = GetContainer(item);

            if (container != null)
            {
                StartDraggingContainer(container);
            }
        }

        /// <summary>
        /// The ghost is parented to the source slot at local zero and marks where the item came
        /// from during the drag. The buy button is swapped for the sell button until the drag ends.
        /// </summary>
        public void StartDraggingContainer(MergingItemContainer container)
        {
            Transform ghost = container.Item.Ghost;
            ghost.SetParent(container.Slot.transform);
            ghost.transform.localPosition = Vector3.zero;
            ghost.gameObject.SetActive(true);
            _draggingContainer = container;
            _draggingContainer.StartDragging();

            container.transform.position = container.Item.Transform.position;
            container.Item.Transform.SetParent(container.transform);
            _sellActiveIcon.SetActive(false);
            BuyButton.gameObject.SetActive(false);
            _sellButton.gameObject.SetActive(true);

            foreach (Slot slot in _slots)
            {
                // Highlights only the slots a drop could merge into: the slot holds an item that
                // is not activated or locked, the slot is not busy with a merge, and CanMerge
                // accepts the pair.
                if (slot.ItemContainer != null && !slot.ItemContainer.Item.IsActivated && !slot.Occupied &&
                    !slot.ItemContainer.Locked &&
                    CanMerge(container.Item, slot.ItemContainer.Item))
                {
                    slot.SetMatchingIconActive(true);
                }
            }
        }

        /// <summary>
        /// Ends a drag without placing anything: the listener hears that the item returned to its
        /// slot, the buy button comes back, and every slot's matching icon is cleared. With no drag
        /// in progress, only the buttons and icons are reset.
        /// </summary>
        public void StopDraggingItem()
        {
            if (_lastOverlappingSlot != null)
            {
                _lastOverlappingSlot.SetMatchingIconActive(false);
            }

            if (_draggingContainer)
            {
                if (_draggingContainer.Item != null)
                {
                    _draggingContainer.StopDragging();
                }

                _listener.OnItemReturnedToSlot(_draggingContainer.Item);
            }

            _draggingContainer = null;
            BuyButton.gameObject.SetActive(true);
            _sellButton.gameObject.SetActive(false);

            foreach (Slot slot in _slots)
            {
                slot.SetMatchingIconActive(false);
            }
        }

        /// <summary>
        /// A slot counts as free only when it has no container and is not Occupied by a running
        /// merge; GetFreeSlotAmount counts with the same rule.
        /// </summary>
        public Slot GetAnyFreeSlot(bool shuffle = false)
        {
            if (shuffle)
            {
                _slots.Shuffle();
            }

            foreach (Slot slot in _slots)
            {
                if (slot.ItemContainer == null && !slot.Occupied)
                {
                    return slot;
                }
            }

            return null;
        }

        public int GetFreeSlotAmount()
        {
            int free = 0;

            foreach (Slot slot in _slots)
            {
                if (slot.ItemContainer == null && !slot.Occupied)
                {
                    free++;
                }
            }

            return free;
        }

        /// <summary>
        /// Matches on Info.Index rather than list position, so the result does not depend on the
        /// current order of _slots.
        /// </summary>
        public Slot GetSlot(int index)
        {
            foreach (Slot slot in _slots)
            {
                if (slot.Info.Index == index)
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes a pooled container, starts it at the spawn point and hands it to the slot; the
        /// ghost is hidden because the item is not being dragged.
        /// </summary>
        public MergingItemContainer AddItem(IMergeItem item, Slot slot)
        {
            MergingItemContainer container = FillContainer(item);
            container.transform.position = _spawnPoint.position;
            slot.Place(container);
            item.Ghost.gameObject.SetActive(false);
            return container;
        }

        /// <summary>
        /// In the editor the mouse position is used. On a device the dragging finger's touch is used
        /// while it exists; without it the last stored point is returned, so the dragged item stays
        /// where the finger left it. Z is set to 0 to keep the point on the board plane.
        /// </summary>
        public Vector3 GetMouseWorldPoint()
        {
            Vector3 screenPoint;

            if (Application.isEditor)
            {
                screenPoint = Input.mousePosition;
            }
            else
            {
                screenPoint = TryGetDraggingTouch(out Touch touch) ? touch.position : _prevScreenTouch;

                _prevScreenTouch = screenPoint;
            }

            Vector3 worldPoint = _cam.ScreenToWorldPoint(screenPoint);
            worldPoint.z = 0f;
            return worldPoint;
        }

        /// <summary>
        /// Always returns null during a drag, so nothing can claim a slot through its SlotInfo
        /// while the player is holding an item.
        /// </summary>
        public Slot GetFreeSlot(SlotInfo info)
        {
            if (IsDraggingItem())
            {
                return null;
            }

            foreach (Slot slot in _slots)
            {
                if (slot.Info == info && slot.ItemContainer == null && !slot.Occupied)
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// On a device, zero touches, or none of the dragging finger, also counts as a release, so a
        /// drag never stays open after that finger has lifted.
        /// </summary>
        private bool IsDraggingPointerUp()
        {
            if (Application.isEditor)
            {
                return Input.GetMouseButtonUp(0);
            }

            if (Input.touchCount == 0)
            {
                return true;
            }

            return !TryGetDraggingTouch(out Touch touch) || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        }

        /// <summary>
        /// The dragging finger's touch, while that finger is on the screen.
        /// </summary>
        private bool TryGetDraggingTouch(out Touch touch)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                touch = Input.GetTouch(i);
                if (touch.fingerId == _draggingFingerId)
                    return true;
            }

            touch = default;
            return false;
        }

        /// <summary>
        /// In the editor, point gets the mouse position every frame but the result is true only on
        /// the frame the button goes down. On a device this also records the finger id of the first
        /// touch for the later release check.
        /// </summary>
        private bool IsDraggingPointerDown(out Vector2 point)
        {
            if (Application.isEditor)
            {
                point = Input.mousePosition;
                return Input.GetMouseButtonDown(0);
            }

            if (Input.touchCount < 1)
            {
                point = Vector2.zero;
                return false;
            }

            Touch touch = Input.GetTouch(0);
            _draggingFingerId = touch.fingerId;
            point = touch.position;
            return touch.phase == TouchPhase.Began;
        }

        /// <summary>
        /// Starts a drag from a slot only if nothing is dragged yet, no window is open, and the
        /// slot's item exists, is not locked, is not activated and is not part of a running merge.
        /// </summary>
        private void TryToDragSlots()
        {
            if (_draggingContainer == null)
            {
                if (IsDraggingPointerDown(out Vector2 point))
                {
                    if (!WindowsManager.Instance.AnyWindowsActive())
                    {
                        Slot slot = GetOverlappingSlot(Cam.Main.ScreenToWorldPoint(point));

                        if (slot && slot.ItemContainer && slot.ItemContainer.Item != null && !slot.Occupied &&
                            !slot.ItemContainer.Locked && !slot.ItemContainer.Item.IsActivated)
                        {
                            StartDraggingContainer(slot.ItemContainer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks up an activated item under the pointer: the item is first returned to its
        /// container and then dragged like a slot item. It does not overlap with TryToDragSlots,
        /// which accepts only items that are not activated.
        /// </summary>
        private void TryToDragItems()
        {
            if (IsDraggingPointerDown(out Vector2 point))
            {
                if (!WindowsManager.Instance.AnyWindowsActive())
                {
                    IMergeItem item = GetOverlappingItem(GetMouseWorldPoint());

                    if (item != null && item.IsActivated)
                    {
                        ReturnItemBackToSlot(item);
                        StartDraggingContainer(item);
                    }
                }
            }
        }

        public bool IsDraggingItem()
        {
            return _draggingContainer != null;
        }

        /// <summary>
        /// Every active container is processed each frame. While ManualFlightController is
        /// animating, -1 is passed instead of the configured lerp speed.
        /// </summary>
        private void Update()
        {
            float lerpSpeed = ManualFlightController.Instance.IsAnimating ? -1f : _itemsMoveLerpSpeed;

            foreach (MergingItemContainer container in _activeContainers)
            {
                container.Process(lerpSpeed, this);
            }

            if (IsDraggingItem())
            {
                var worldPoint = GetMouseWorldPoint();
                var point = new Vector3(worldPoint.x, worldPoint.y, -0.1f);
                var position = GetMouseWorldPoint();
                Slot overlappingSlot = GetOverlappingSlot(position);
                // The item follows the pointer at z -0.1 while the overlap tests use the point at
                // z 0.
                _draggingContainer.Item.ProcessDragging(point, _draggingContainer.transform);

                // Release is resolved in a fixed order: activation wins over selling, selling wins
                // over dropping on a slot, and anything else returns the item to its slot.
                if (IsDraggingPointerUp())
                {
                    // A hidden merge area counts as an activation drop wherever the pointer is.
                    if (IsPointerOverActivatorTrigger(position) || !ManualFlightController.Instance.IsMergeAreaVisible)
                    {
                        _draggingContainer.StopDragging();

                        _listener.OnItemActivated(_draggingContainer.Item, out bool activated);

                        // When the listener reports activated, the item is left out of its slot and
                        // the drag is cleared directly, so OnItemReturnedToSlot is not sent;
                        // otherwise the drag ends as an ordinary return.
                        if (activated)
                        {
                            OnItemActivated?.Invoke(_draggingContainer.Item);
                            BuyButton.gameObject.SetActive(true);
                            _sellButton.gameObject.SetActive(false);

                            _draggingContainer = null;

                            foreach (Slot slot in _slots)
                            {
                                slot.SetMatchingIconActive(false);
                            }
                        }
                        else
                        {
                            StopDraggingItem();
                        }

                        return;
                    }

                    if (IsPointerOverSellButton(position) && _listener.CanSell(_draggingContainer.Item))
                    {
                        // The item is read before its container is removed so it can still be
                        // passed to SellItem afterwards.
                        IMergeItem item = _draggingContainer.Item;
                        RemoveItemContainer(_draggingContainer);
                        StopDraggingItem();
                        _listener.SellItem(item);
                        return;
                    }

                    if (overlappingSlot)
                    {
                        DropDraggingItem(overlappingSlot);
                    }

                    // Also runs after a merge has started; by then the coroutine has already
                    // cleared _draggingContainer, so this only restores the buttons and icons.
                    StopDraggingItem();
                }

                // Refreshed every frame of a drag, so the sell highlight turns on only while the
                // pointer is over the sell button.
                _sellActiveIcon.SetActive(IsPointerOverSellButton(position));
            }
            else if (CanDrag)
            {
                // A tap on a locked slot only unlocks it and returns, so the same tap never starts
                // a drag.
                if (IsDraggingPointerDown(out Vector2 point) && !WindowsManager.Instance.AnyWindowsActive())
                {
                    Slot slot = GetOverlappingSlot(_cam.ScreenToWorldPoint(point));
                    if (slot && slot.ItemContainer != null && slot.ItemContainer.Locked)
                    {
                        slot.ItemContainer.Locked = false;
                        _listener.Unlock(slot.ItemContainer.Item);
                        return;
                    }
                }

                TryToDragSlots();
                TryToDragItems();
            }
        }

        private bool IsPointerOverSellButton(Vector3 worldPos)
        {
            return IsPointerOverCollider(worldPos, _sellButton);
        }

        /// <summary>
        /// Reports whether the given collider is among the colliders at the point, using the shared
        /// buffer.
        /// </summary>
        private bool IsPointerOverCollider(Vector3 worldPos, Collider2D coll)
        {
            int count = Physics2D.OverlapPointNonAlloc(worldPos, _colliderBuffer);

            for (int i = 0; i < count; i++)
            {
                if (_colliderBuffer[i] == coll)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsPointerOverActivatorTrigger(Vector3 worldPos)
        {
            return IsPointerOverCollider(worldPos, _activatorDropTrigger);
        }

        /// <summary>
        /// Returns the first collider hit in buffer order that carries a Slot, or null.
        /// </summary>
        private Slot GetOverlappingSlot(Vector3 worldPos)
        {
            int count = Physics2D.OverlapPointNonAlloc(worldPos, _colliderBuffer);

            for (int i = 0; i < count; i++)
            {
                var slot = _colliderBuffer[i].GetComponent<Slot>();

                if (slot)
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetOverlappingSlot, but looks for an IMergeItem component on the hit colliders.
        /// </summary>
        private IMergeItem GetOverlappingItem(Vector3 worldPos)
        {
            int count = Physics2D.OverlapPointNonAlloc(worldPos, _colliderBuffer);

            for (int i = 0; i < count; i++)
            {
                IMergeItem item = _colliderBuffer[i].GetComponent<IMergeItem>();

                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// A slot busy with a merge or holding a locked item refuses the drop. If the target is
        /// another slot, the dragged container is taken out of its source slot first, so that
        /// placing or swapping does not leave it recorded in two slots.
        /// </summary>
        private void DropDraggingItem(Slot slot)
        {
            if (slot.Occupied || (slot.ItemContainer != null && slot.ItemContainer.Locked))
            {
                StopDraggingItem();
                return;
            }

            if (_draggingContainer.Slot != slot)
            {
                _draggingContainer.Slot.RemoveContainer();
            }

            // An empty target is a plain move; the listener receives both the old and the new
            // SlotInfo before the slot is reassigned.
            if (slot.ItemContainer == null)
            {
                _listener.OnItemSlotChanged(_draggingContainer.Item, _draggingContainer.Slot.Info, slot.Info);
                slot.Place(_draggingContainer);
            }
            else
            {
                MergingItemContainer b = slot.ItemContainer;
                MergingItemContainer a = _draggingContainer;

                // The slot's own container is passed as the first container and the dragged one as
                // the second.
                if (CanMerge(b.Item, a.Item))
                {
                    StartCoroutine(MergingAnimation(b, a, slot));
                }
                else
                {
                    // Swap: the dragged container takes the target slot and the target's container
                    // moves to the dragged one's old slot. Dropping on the item's own slot ends up
                    // here too, because CanMerge rejects an item paired with itself, so the item
                    // is simply placed back.
                    Slot oldSlot = _draggingContainer.Slot;
                    slot.Place(_draggingContainer);
                    oldSlot.Place(b);
                }
            }
        }

        private bool CanMerge(IMergeItem a, IMergeItem b)
        {
            // Both items must be distinct, ready and of equal level below _maxLevel. For example,
            // with _maxLevel 10, two level 3 items merge into level 4, while two level 10 items
            // never merge, so a merge never produces a level above _maxLevel.
            return a != null && b != null && a != b && a.ReadyToBeMerged() && b.ReadyToBeMerged() &&
                   a.Level == b.Level && a.Level < _maxLevel;
        }

        /// <summary>
        /// Takes the first inactive container, activates it, sets it up with the item and records
        /// it as active.
        /// </summary>
        private MergingItemContainer FillContainer(IMergeItem item)
        {
            foreach (MergingItemContainer container in _itemContainers)
            {
                if (!container.gameObject.activeSelf)
                {
                    container.gameObject.SetActive(true);
                    container.SetUp(item);
                    _activeContainers.Add(container);
                    return container;
                }
            }

            // this shouldnt be happening
            MergingItemContainer newContainer = CreateContainer();
            // CreateContainer has already added it to _itemContainers, so the pool grows by one.
            newContainer.gameObject.SetActive(true);
            newContainer.SetUp(item);
            _activeContainers.Add(newContainer);
            Debug.LogError("All containers are being used..? what..");
            return newContainer;
        }

        /// <summary>
        /// Detaches the container from its slot, if it has one, before it is released, so the slot
        /// reads as empty again.
        /// </summary>
        public void RemoveItemContainer(MergingItemContainer container)
        {
            if (container.Slot)
            {
                container.Slot.RemoveContainer();
            }

            _activeContainers.Remove(container);
            container.Release();
        }

        /// <summary>
        /// The parameter a is the container that was already in the slot and b is the dragged one.
        /// Clearing the drag first makes Update's later StopDraggingItem a plain reset. The three
        /// slots stay Occupied until the end, so they cannot be dragged from, dropped on or handed
        /// out as free during the roughly 0.6 seconds the three phases take.
        /// </summary>
        private IEnumerator MergingAnimation(MergingItemContainer a, MergingItemContainer b, Slot slot)
        {
            _draggingContainer.StopDragging();
            _draggingContainer = null;

            Slot slotA = a.Slot;
            Slot slotB = b.Slot;
            slotA.Occupied = true;
            slotB.Occupied = true;
            slot.Occupied = true;

            float t = 0f;

            // With _slotWidth 1 and the pivot at (2, 0, 0), a moves out to (2.5, 0, 0) and b to
            // (1.5, 0, 0) before both converge on the pivot.
            Vector3 targetA = slot.Pivot + new Vector3(_slotWidth / 2, 0, 0);
            Vector3 targetB = slot.Pivot - new Vector3(_slotWidth / 2, 0, 0);

            Vector3 currentA = a.transform.position;
            Vector3 currentB = b.transform.position;

            IMergeItem itemA = a.Item;
            IMergeItem itemB = b.Item;

            itemA.Ghost.gameObject.SetActive(false);
            itemB.Ghost.gameObject.SetActive(false);

            itemA.StartMergeAnimation();
            itemB.StartMergeAnimation();

            while (t < 1f)
            {
                float eval = _mergeOutCurve.Evaluate(t);
                a.transform.position = Vector3.Lerp(currentA, targetA, eval);
                b.transform.position = Vector3.Lerp(currentB, targetB, eval);
                // Dividing by 0.2 makes t reach 1 after about 0.2 seconds regardless of frame
                // rate; at 60 frames per second that is about 12 frames.
                t += Time.deltaTime / 0.2f;
                yield return null;
            }

            t = 0f;
            currentA = targetA;
            currentB = targetB;
            targetA = slot.Pivot;
            targetB = slot.Pivot;

            _mergeEffect.Play(slot.transform.position);
            // A previous merge sound is stopped so that quick merges do not stack sounds.
            if (_audioSource != null)
            {
                _audioSource.Stop();
                _audioSource = null;
            }
          // The integer overload of Random.Range excludes its upper bound, so any clip from index
          // 0 to Length - 1 can be chosen. The loop flag is turned off so the clip plays once.
          _audioSource = SoundManager.Instance.PlayLoopSound(_mergeSounds[UnityEngine.Random.Range(0, _mergeSounds.Length)]);
          if (_audioSource)
          {
              _audioSource.loop = false;
          }
            while (t < 1f)
            {
                float eval = _mergeInCurve.Evaluate(t);
                a.transform.position = Vector3.Lerp(currentA, targetA, eval);
                b.transform.position = Vector3.Lerp(currentB, targetB, eval);
                t += Time.deltaTime / 0.2f;
                yield return null;
            }

            itemA.FinishMergeAnimation();
            itemB.FinishMergeAnimation();

            // Both old containers are released before the factory creates the new item, so their
            // slot and pool entries are free for it.
            RemoveItemContainer(a);
            RemoveItemContainer(b);

            // The levels are equal, so using itemA's level gives the same result as itemB's.
            IMergeItem newItem = _itemsFactory.Create(itemA.Level + 1, slot.Info);
            OnItemsMerged?.Invoke(newItem);
            _listener.OnItemsMerged(itemA, itemB);
            MergingItemContainer container = AddItem(newItem, slot);

            // AddItem starts the container at the spawn point; it is moved to the pivot and scaled
            // to zero so the bounce grows it in place.
            container.transform.localScale = Vector3.zero;
            container.transform.position = slot.Pivot;

            t = 0f;

            while (t < 1f)
            {
                float eval = _createBounceCurve.Evaluate(t);
                container.transform.localScale = Vector3.one * eval;
                t += Time.deltaTime / 0.2f;
                yield return null;
            }

            // Set explicitly because the loop's last evaluation happens at a t just below 1.
            container.transform.localScale = Vector3.one;
            // Releasing the slots last keeps the new item from being dragged before its bounce
            // ends.
            slot.Occupied = false;

            slotA.Occupied = false;
            slotB.Occupied = false;
        }
    }
}
