/*
 * Represents a board position that holds one item container, fades its icon in when an item is
 * placed and out when it is removed, and shows the held item's level. Place links container, slot
 * and item info both ways and parents the item's ghost here, while RemoveContainer drops only the
 * slot's own reference. A click on a slot holding an activated item asks the merge controller to
 * return that item when dragging is allowed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using GalaxyMerge.Utils;

namespace ZalraTia {
    public class Slot : MonoBehaviour, IPointerClickHandler {
        [SerializeField] private Transform _pivot = default;
        [SerializeField] private TextMeshPro _levelText = default;
        [SerializeField] private SpriteRenderer _icon = default;
        [SerializeField] private SpriteRenderer _matchingIcon = default;

        public MergingItemContainer ItemContainer { get; private set; }
        public SlotInfo Info;

        public Vector3 Pivot => _pivot.position;
        public bool Occupied { get; set; }

        /// <summary>
        /// Seconds for a full fade: at 60 fps each frame changes alpha by about 0.083, so a fade
        /// takes about twelve frames.
        /// </summary>
        private float _fadeTime = 0.2f;
        private Coroutine _alphaChangingRoutine;

        public void Init() {
            // Starting with no container also starts a fade-out routine; the icon alpha is then
            // set to zero directly.
            RemoveContainer();

            _icon.color = _icon.color.SetAlpha(0f);

            EnableLevelText(false);
        }

        public void Place(MergingItemContainer container) {
            container.Item.Ghost.SetParent(transform);
            container.Item.Ghost.gameObject.SetActive(true);

            container.Item.Ghost.localPosition = Vector3.zero;

            ItemContainer = container;
            ItemContainer.Slot = this;

            container.Item.Slot = Info;

            // A running fade is stopped first so fade-in and fade-out never compete over the icon
            // alpha.
            if (_alphaChangingRoutine != null)  {
                SwiftRoutine.Stop(_alphaChangingRoutine);
            }

            _alphaChangingRoutine = SwiftRoutine.DoEveryFrameWhile(
                condition: () => _icon.color.a < 1f,
                action: () => {
                    _icon.color = _icon.color.AddAlpha(Time.deltaTime / _fadeTime);
                }
            );

            // Locked containers show no level text.
            EnableLevelText(!container.Locked);		
        }

        public void RemoveContainer() {
            // ItemContainer.Slot is left pointing here; only this side of the link is cleared.
            ItemContainer = null;

            EnableLevelText(false);

            if (_alphaChangingRoutine != null) {
                SwiftRoutine.Stop(_alphaChangingRoutine);
            }

            _alphaChangingRoutine = SwiftRoutine.DoEveryFrameWhile(
                condition: () => _icon.color.a > 0,
                action: () => {
                    _icon.color = _icon.color.AddAlpha(-Time.deltaTime / _fadeTime);
                }
            );
        }

        public void EnableLevelText(bool enable) {		
            // The level appears only when a container is held and enable is true; otherwise the
            // text is emptied.
            if (ItemContainer != null & enable) {
                _levelText.text = ItemContainer.Item.Level.ToString();
            }
            else {
                _levelText.text = "";
            }
        }

        public void SetMatchingIconActive(bool active) {
            _matchingIcon.gameObject.SetActive(active);
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Unity's bool conversion treats a destroyed container as absent.
            if (ItemContainer && ItemContainer.Item.IsActivated) {		
                if (MergeController.Instance.CanDrag) {
                    MergeController.Instance.ReturnItemBackToSlot(ItemContainer);
                }
            }
        }
    }
}
