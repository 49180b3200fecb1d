// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem component, UIBehaviour, the
// drag handler interfaces and PointerEventData. No input is read: the host (or a test) builds a
// PointerEventData and calls the handlers itself.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public class UIBehaviour : MonoBehaviour { }

    /// <summary>The scene's event system; only its presence matters here.</summary>
    public class EventSystem : UIBehaviour
    {
        /// <summary>The first live, active event system, or null.</summary>
        public static EventSystem current => FindAnyObjectByType<EventSystem>();
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    /// <summary>A pointer's state for one event, in screen pixels.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
    }
}
