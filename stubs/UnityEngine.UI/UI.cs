// Stand-in for Unity's UI (UnityEngine.UI): graphics keep their values, selectables honour CanvasGroups, events invoke their listeners.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color _color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] bool _raycastTarget = true;

        public virtual Color color { get { return _color; } set { _color = value; } }
        public virtual bool raycastTarget { get { return _raycastTarget; } set { _raycastTarget = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string _text = "";

        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite _sprite;
        [SerializeField] float _fillAmount = 1f;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = System.Math.Clamp(value, 0f, 1f); } }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool _interactable = true;

        public bool interactable { get { return _interactable; } set { _interactable = value; } }

        // False when not interactable itself or when an enabled CanvasGroup on it or a parent (up to one that ignores its parents) is not interactable.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    if (!g.interactable)
                    {
                        return false;
                    }
                    stop |= g.ignoreParentGroups;
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null && !es.alreadySelecting)
            {
                es.SetSelectedGameObject(gameObject);
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool _isOn = true;
        ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string _text = "";
        OnChangeEvent _onValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (_text == value)
                {
                    return;
                }
                _text = value;
                _onValueChanged.Invoke(value);
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
