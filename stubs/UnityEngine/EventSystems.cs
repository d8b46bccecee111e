// Stand-in for the Unity engine (headless): UnityEngine.EventSystems types that the game implements or receives.
// Nothing routes pointer events; the command reader calls OnPointerClick directly.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public abstract class AbstractEventData
    {
        public bool used { get; private set; }
        public virtual void Use() => used = true;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public int clickCount { get; set; } = 1;
    }
}
