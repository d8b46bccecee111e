using UnityEngine;

namespace GalaxyMerge.View.UI
{
    /// <summary>
    /// Embeds another window inside a parent window. It shows and hides that window with the parent
    /// and fits it to the container's position and size on every show.
    /// </summary>
    public class WindowContainer : MonoBehaviour
    {
        [SerializeField] private RectTransform _container;
        [SerializeField] private Window _window;

        private void Awake()
        {
            // Uses the closest Window at or above this object, and hooks its serialized events
            // that Show and OnHide raise.
            Window parent = GetComponentInParent<Window>();
            parent.OnWindowShown.AddListener(OnShow);
            parent.OnWindowHidden.AddListener(OnHide);
        }

        private void OnShow()
        {
            _window.Show();
            _window.Rect.position = _container.position;
            _window.Rect.sizeDelta = _container.rect.size;
        }    
        
        private void OnHide()
        {
            _window.Hide();
        }
    }
}
