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
        // False when an enabled CanvasGroup on it or a parent is not interactable.
        public virtual bool IsInteractable()
        {
            // Unlike Unity, there is no interactable flag on the selectable itself, and
            // ignoreParentGroups is not honoured, so any enabled, non-interactable group up to the
            // root blocks it.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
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
        [SerializeField] bool _isOn = true;

        /// <summary>
        /// Setting isOn only stores the value, while Unity's Toggle also fires onValueChanged.
        /// </summary>
        public bool isOn { get { return _isOn; } set { _isOn = value; } }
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
