/*
 * A reusable dialog panel that writes a title, a message and up to three button captions from a
 * DPDialogOptions, plays the inherited show transition, and reports back when any button is
 * clicked. Every button gets two listeners in order: the caller's action from the options, then
 * DoClose. DoClose collects returnedData and calls the onClose callback with the dialog. That
 * callback is stored only in the show-completion callback, so it becomes current once the
 * transition has finished. The dialog never hides itself; hiding and cleanup belong to whoever
 * receives onClose.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DPDialogBase : DPScreenBase
{
    [Header("Dialog Variables")]
    [SerializeField] private TextMeshProUGUI TitleLabel;
    [SerializeField] private TextMeshProUGUI MessageLabel;
    [SerializeField] private Button ButtonYesOk;
    [SerializeField] private Button ButtonNo;
    [SerializeField] private Button ButtonCancel;

    /// <summary>
    /// Filled by DoClose from CollectReturnedData right before onClose runs, so the receiver can
    /// read it from the dialog it is handed.
    /// </summary>
    public object returnedData;
    /// <summary>
    /// Set when the show transition completes and overwritten on each showing; DoClose skips it
    /// while it is still null.
    /// </summary>
    private System.Action<DPDialogBase> onClose;

    /// <summary>
    /// Added after each button's option action, so the caller's action has already run by the time
    /// data is collected and onClose fires.
    /// </summary>
    private void DoClose()
    {
        print("Closing dialog");
        returnedData = CollectReturnedData();
        if (onClose != null) onClose(this);
    }

    /// <summary>
    /// Plain dialogs report null; subclasses override this to return whatever their inputs hold at
    /// the moment a button is clicked.
    /// </summary>
    protected virtual object CollectReturnedData()
    {
        return null;
    }

    public void ShowDialog(DPDialogOptions options, System.Action onComplete, System.Action<DPDialogBase> onClose)
    {
        if (TitleLabel != null)
        {
            TitleLabel.text = options.Title;
        }

        if (MessageLabel != null)
        {
            MessageLabel.text = options.Message;
        }

        if (ButtonYesOk != null)
        {
            // Yes/Ok is always shown, even when OnClickYesOk is null; clicking it then only closes
            // the dialog.
            ButtonYesOk.gameObject.SetActive(true);
            // The same instance is reused across showings, so listeners added by an earlier
            // ShowDialog are dropped first; otherwise every showing would stack another action and
            // another DoClose on the button.
            ButtonYesOk.onClick.RemoveAllListeners();
            ButtonYesOk.onClick.AddListener(() =>
            {
                // The lambda captures this options object, so a later ShowDialog with new options
                // does not change what a listener added now will call.
                if (options.OnClickYesOk != null)
                {
                    options.OnClickYesOk();
                }
            });

            ButtonYesOk.onClick.AddListener(DoClose);

            // Both a TextMeshPro and a legacy Text caption are updated, so either kind of label in
            // the button prefab gets the text.
            TextMeshProUGUI tmpLabel = ButtonYesOk.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpLabel != null)
            {
                tmpLabel.text = options.ClickYesOkLabel;
            }

            Text label = ButtonYesOk.GetComponentInChildren<Text>();
            if (label != null)
            {
                label.text = options.ClickYesOkLabel;
            }

            // The options tooltip, which may be null, replaces whatever the DPTooltip on the
            // button held before.
            DPTooltip tooltip = ButtonYesOk.GetComponent<DPTooltip>();
            if (tooltip != null)
            {
                tooltip.tooltipText = options.ClickYesOkTooltip;
            }
        }

        if (ButtonNo != null)
        {
            // No is visible only when it has an action. For example, new DPDialogOptions("T", "M")
            // leaves OnClickNo and OnClickCancel null, giving a single "Ok" button.
            ButtonNo.gameObject.SetActive(options.OnClickNo != null);
            ButtonNo.onClick.RemoveAllListeners();
            ButtonNo.onClick.AddListener(() =>
            {
                if (options.OnClickNo != null)
                {
                    options.OnClickNo();
                }
            });

            ButtonNo.onClick.AddListener(DoClose);

            TextMeshProUGUI tmpLabel = ButtonNo.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpLabel != null)
            {
                tmpLabel.text = options.ClickNoLabel;
            }

            Text label = ButtonNo.GetComponentInChildren<Text>();
            if (label != null)
            {
                label.text = options.ClickNoLabel;
            }

            DPTooltip tooltip = ButtonNo.GetComponent<DPTooltip>();
            if (tooltip != null)
            {
                tooltip.tooltipText = options.ClickNoTooltip;
            }
        }

        if (ButtonCancel != null)
        {
            // Same rule as No: without OnClickCancel the button is hidden but still rewired.
            ButtonCancel.gameObject.SetActive(options.OnClickCancel != null);
            ButtonCancel.onClick.RemoveAllListeners();
            ButtonCancel.onClick.AddListener(() =>
            {
                if (options.OnClickCancel != null)
                {
                    options.OnClickCancel();
                }
            });

            ButtonCancel.onClick.AddListener(DoClose);

            TextMeshProUGUI tmpLabel = ButtonCancel.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpLabel != null)
            {
                tmpLabel.text = options.ClickCancelLabel;
            }

            Text label = ButtonCancel.GetComponentInChildren<Text>();
            if (label != null)
            {
                label.text = options.ClickCancelLabel;
            }

            DPTooltip tooltip = ButtonCancel.GetComponent<DPTooltip>();
            if (tooltip != null)
            {
                tooltip.tooltipText = options.ClickCancelTooltip;
            }
        }

        // onClose is assigned only here, after the transition ends, and then onComplete runs; the
        // manager uses onComplete to enable interaction and pick the selection.
        base.Show(() =>
        {
            this.onClose = onClose;
            if (onComplete != null) onComplete();
        });
    }
}

/// <summary>
/// The data a dialog needs for one showing. For No and Cancel, whether the action is null also
/// decides whether the button appears.
/// </summary>
public class DPDialogOptions
{
    public string Title;
    public string Message;

    public string ClickYesOkLabel;
    public string ClickYesOkTooltip;
    public System.Action OnClickYesOk;

    public string ClickNoLabel;
    public string ClickNoTooltip;
    public System.Action OnClickNo;

    public string ClickCancelLabel;
    public string ClickCancelTooltip;
    public System.Action OnClickCancel;

    /// <summary>
    /// Defaults give an "Ok" caption, an empty No caption and a null Cancel caption; only the
    /// actions, not the captions, decide visibility.
    /// </summary>
    public DPDialogOptions(
        string Title,
        string Message,

        string ClickYesOkLabel = "Ok",
        System.Action OnClickYesOk = null,
        string ClickYesOkTooltip = null,

        string ClickNoLabel = "",
        System.Action OnClickNo = null,
        string ClickNoTooltip = null,

        string ClickCancelLabel = null,
        System.Action OnClickCancel = null,
        string ClickCancelTooltip = null)
    {
        this.Title = Title;
        this.Message = Message;

        this.ClickYesOkLabel = ClickYesOkLabel;
        this.ClickYesOkTooltip = ClickYesOkTooltip;
        this.OnClickYesOk = OnClickYesOk;

        this.ClickNoLabel = ClickNoLabel;
        this.ClickNoTooltip = ClickNoTooltip;
        this.OnClickNo = OnClickNo;

        this.ClickCancelLabel = ClickCancelLabel;
        this.ClickCancelTooltip = ClickCancelTooltip;
        this.OnClickCancel = OnClickCancel;
    }
}
