// Stand-in for Unity's UnityEngine.EventSystems: the current EventSystem, selection with select/deselect events, event data and handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        public static EventSystem current
        {
            // The last system registered is current, so enabling a system here makes it current,
            // unlike Unity, where the first enabled system stays current.
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set
            {
                systems.Remove(value);
                if (value != null)
                {
                    systems.Add(value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData());
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == this.selected)
            {
                return;
            }
            selecting = true;
            Send<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
            this.selected = selected;
            Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            selecting = false;
        }

        // Calls the active and enabled behaviours of the object that implement T; an exception is logged, as Unity's event execution does.
        static void Send<T>(GameObject go, System.Action<T> call) where T : class
        {
            if (go == null)
            {
                return;
            }
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
            {
                if (b is T h && b.enabled && b.gameObject.activeInHierarchy)
                {
                    try
                    {
                        call(h);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
            }
        }

        internal static void HostReset()
        {
            systems.Clear();
        }
    }
}
