// Stand-in for Unity's event system types that the UI scripts name: UIBehaviour, EventSystem, PointerEventData.
namespace UnityEngine.EventSystems;

public abstract class UIBehaviour : MonoBehaviour
{
    // The hook that UI scripts override; the base has nothing to start.
    protected virtual void Start()
    {
    }
}

public class EventSystem : UIBehaviour
{
}

public class PointerEventData
{
    public PointerEventData(EventSystem eventSystem) { }
}
