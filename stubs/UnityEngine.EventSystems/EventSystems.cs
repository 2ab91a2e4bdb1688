// Plain stand-in for Unity's event system (UnityEngine.EventSystems), written from what the game's scripts call.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        // Set by the host when the pointer is over a UI element; there is no UI raycasting here.
        public bool PointerOverGameObject;
        public bool IsPointerOverGameObject() { return PointerOverGameObject; }
    }

    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
