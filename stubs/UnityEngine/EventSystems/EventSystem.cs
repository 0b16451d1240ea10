// Stand-in for Unity UI (UnityEngine.EventSystems): no pointer input, so the pointer is never over UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}
