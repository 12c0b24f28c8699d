using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// While enabled, a lost selection (a click on nothing) goes back to the last selected object, so
/// keyboard and pad navigation always has a control to start from.
/// </summary>
public class EventPreventDeselection : MonoBehaviour
{
    private GameObject lastSelected;

    void Update()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
            return;

        if (eventSystem.currentSelectedGameObject != null)
        {
            lastSelected = eventSystem.currentSelectedGameObject;
        }
        else if (lastSelected != null && lastSelected.activeInHierarchy)
        {
            // An object that was hidden in the meantime is not selected again.
            eventSystem.SetSelectedGameObject(lastSelected);
        }
    }
}
