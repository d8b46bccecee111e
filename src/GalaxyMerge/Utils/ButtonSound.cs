/*
 * Plays the sound manager's click sound whenever the pointer clicks the object carrying this
 * component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using GalaxyMerge.Managers;

namespace GalaxyMerge.Utils
{
    public class ButtonSound : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            SoundManager.Instance.PlaySound(SoundManager.Instance.ClickSound);
        }
    }
}
