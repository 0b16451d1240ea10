// Stand-in for Unity UI (UnityEngine.EventSystems): marks the clickable UI components (Button, Toggle).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
    }
}
