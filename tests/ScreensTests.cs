/*
 * Tests menu UI. Menu builds two screens, a dialog and a tooltip template as inactive prefabs,
 * lists them in a DPScreenList, and activates a canvas carrying DPScreenManager, which shows
 * copies under its root. Tests call ShowScreen, ShowDialog and the tooltip pointer handlers, step
 * frames for the tweens, and check active flags, CanvasGroup alpha and interactable, and
 * EventSystem selection. The rest covers key rebinding through cInput, the loading singletons with
 * scenes registered on UnityHost, and DPTransitionManager fades.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScreensTests : WorldTest
{
    class SlowShow : DPScreenTranstionBase
    {
        /// <summary>
        /// A one-second fade in, long enough to catch Options part way through.
        /// </summary>
        public override Sequence GetTranstion(DPScreenBase s) { var q = DOTween.Sequence(); q.Append(s.CanvasGroup.DOFade(1, 1f)); return q; }
    }

    /// <summary>
    /// This value reaches the close callback, seen as "closed answer".
    /// </summary>
    class AskDialog : DPDialogBase { protected override object CollectReturnedData() { return "answer"; } }

    EventSystem events;

    static GameObject UI(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static Button Btn(string name, Transform parent)
    {
        var go = UI(name, parent);
        UI("Text", go.transform).AddComponent<Text>();
        return go.AddComponent<Button>();
    }

    static T Find<T>(Component root, string name) where T : Component
    {
        // Looks in inactive objects too and matches by prefix, so copies whose names gained
        // "(Clone)" when instantiated are still found.
        return root.GetComponentsInChildren<T>(true).First(c => c.gameObject.name.StartsWith(name));
    }

    // The menu scene: screens Main (start) and Options, dialog Ask, a tooltip template, on a canvas with a camera.
    DPScreenManager Menu(DPScreenTranstion optionsShow = null)
    {
        events = new GameObject("EventSystem").AddComponent<EventSystem>();
        var cam = new GameObject("Cam").AddComponent<Camera>();
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -10);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var main = UI("Main", prefabs.transform).AddComponent<DPScreenBase>();
        main.defaultFirstSelected = Btn("Start", main.transform);
        Btn("Other", main.transform).gameObject.AddComponent<DPTooltip>().tooltipText = "Other tip";
        var options = UI("Options", prefabs.transform).AddComponent<DPScreenBase>();
        Btn("Back", options.transform);
        // Only Options gets the custom show transition, and only when one is passed.
        if (optionsShow != null) Set(options, "TranstionShow", optionsShow);
        var dialog = UI("Ask", prefabs.transform).AddComponent<AskDialog>();
        Set(dialog, "TitleLabel", UI("Title", dialog.transform).AddComponent<TextMeshProUGUI>());
        Set(dialog, "MessageLabel", UI("Message", dialog.transform).AddComponent<TextMeshProUGUI>());
        Set(dialog, "ButtonYesOk", Btn("Yes", dialog.transform));
        Set(dialog, "ButtonNo", Btn("No", dialog.transform));
        Set(dialog, "ButtonCancel", Btn("Cancel", dialog.transform));
        var tip = UI("Tip", prefabs.transform);
        tip.AddComponent<CanvasGroup>();
        tip.AddComponent<DPTooltipBase>();
        UI("Bg", tip.transform).AddComponent<Image>();
        UI("Label", tip.transform).AddComponent<Text>();
        var list = ScriptableObject.CreateInstance<DPScreenList>();
        list.StartScreen = main;
        list.ScreensList = new List<DPScreenData> { new DPScreenData { ScreenName = "Main", UIPrefab = main }, new DPScreenData { ScreenName = "Options", UIPrefab = options } };
        list.DialogsList = new List<DPDialogData> { new DPDialogData { ScreenName = "Ask", UIPrefab = dialog } };
        // The canvas starts inactive, so the manager wakes with its list and tooltip template
        // already set.
        var canvas = UI("Canvas", null, false);
        canvas.AddComponent<Canvas>().worldCamera = cam;
        var m = canvas.AddComponent<DPScreenManager>();
        Set(m, "ScreenListFile", list);
        Set(m, "UITooltipTemplate", tip);
        canvas.SetActive(true);
        return m;
    }

    [Fact]
    public void Screens_StartScreenThenSwitchWithTransitionsRestoringSelection()
    {
        var slow = ScriptableObject.CreateInstance<DPScreenTranstion>();
        slow.TranstionClass = typeof(SlowShow);
        var m = Menu(slow);
        DPScreenBase main = Find<DPScreenBase>(m, "Main"), options = Find<DPScreenBase>(m, "Options");
        // The start screen opens at once; 25 frames later it is fully shown and its Start button
        // is selected.
        Assert.True(main.gameObject.activeSelf && m.IsScreenOpened("Main"));
        Frames(25);
        Assert.True(main.CanvasGroup.alpha == 1 && main.CanvasGroup.interactable);
        Assert.Equal(Find<Button>(main, "Start").gameObject, events.currentSelectedGameObject);
        var other = Find<Button>(main, "Other").gameObject;
        // other is remembered as the selection to restore when Main comes back.
        m.ShowScreen("Options", other);
        Frames(10);
        // Ten frames in, Main is fading out and locked while Options is still inactive: the old
        // screen hides before the new one shows.
        Assert.True(main.gameObject.activeSelf && main.CanvasGroup.alpha < 1 && !main.CanvasGroup.interactable);
        Assert.False(options.gameObject.activeSelf);
        Frames(30);
        Assert.False(main.gameObject.activeSelf);
        Assert.True(options.gameObject.activeSelf && m.IsScreenOpened("Options"));
        // Forty frames in, Options is active and part way through SlowShow's one-second fade.
        Assert.InRange(options.CanvasGroup.alpha, 0.1f, 0.9f);
        Frames(60);
        Assert.Equal(1f, options.CanvasGroup.alpha);
        // Options has no defaultFirstSelected, yet its Back button is expected to be selected.
        Assert.Equal(Find<Button>(options, "Back").gameObject, events.currentSelectedGameObject);
        m.ShowScreen("Main");
        Frames(60);
        Assert.Equal(other, events.currentSelectedGameObject);
        m.HideScreen();
        Frames(30);
        Assert.False(main.gameObject.activeSelf || m.IsScreenOpened("Main"));
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void ScreenRules_UnknownNameLogged_QueuedScreensOpenOneAfterTheOther()
    {
        var m = Menu();
        Frames(25);
        DPScreenBase main = Find<DPScreenBase>(m, "Main"), options = Find<DPScreenBase>(m, "Options");
        // An unknown name is logged and ignored; the two requests after it are queued.
        m.ShowScreen("Nowhere");
        Assert.True(Logged("Screen not Registered: Nowhere"));
        m.ShowScreen("Options");
        m.ShowScreen("Main");
        bool both = false, optionsShown = false;
        // Sampled every frame for 120 frames: the screens are never active together, Options is
        // fully shown at some point, and Main ends open.
        for (int i = 0; i < 120; i++)
        {
            Frames(1);
            both |= main.gameObject.activeSelf && options.gameObject.activeSelf;
            optionsShown |= options.CanvasGroup.alpha == 1;
        }
        Assert.False(both);
        Assert.True(optionsShown);
        Assert.True(m.IsScreenOpened("Main") && main.CanvasGroup.alpha == 1 && !options.gameObject.activeSelf);
    }

    [Fact]
    public void Dialog_ShowsButtonsWithCallbacks_BlocksThenClosesAndRestoresFocus()
    {
        var m = Menu();
        Frames(25);
        var main = Find<DPScreenBase>(m, "Main");
        var other = Find<Button>(main, "Other").gameObject;
        var dlg = Find<DPDialogBase>(m, "Ask");
        var calls = new List<string>();
        // Yes and No get labels and callbacks, and no Cancel label is given, so Cancel stays
        // hidden.
        m.ShowDialog("Ask", new DPDialogOptions("Quit", "Leave?", "Yes", () => calls.Add("yes"), null, "No", () => calls.Add("no")), other, d => calls.Add("closed " + d));
        var blocker = m.transform.Find("Root/ScreensBlocker").GetComponent<CanvasGroup>();
        var screens = m.transform.Find("Root/ScreensRoot").GetComponent<CanvasGroup>();
        // Right after the call the dialog is active, the blocker catches raycasts and the screens
        // root is no longer interactable.
        Assert.True(dlg.gameObject.activeSelf && m.IsDialogOpened("Ask") && blocker.blocksRaycasts && !screens.interactable);
        Frames(25);
        Assert.Equal(1f, blocker.alpha);
        Assert.Equal("Quit", Find<TextMeshProUGUI>(dlg, "Title").text);
        Assert.Equal("Leave?", Find<TextMeshProUGUI>(dlg, "Message").text);
        Button yes = Find<Button>(dlg, "Yes"), no = Find<Button>(dlg, "No");
        Assert.True(yes.gameObject.activeSelf && no.gameObject.activeSelf && !Find<Button>(dlg, "Cancel").gameObject.activeSelf);
        Assert.Equal("No", no.GetComponentInChildren<Text>().text);
        Assert.Equal(yes.gameObject, events.currentSelectedGameObject);
        // Clicking No runs its callback and then the close callback with the returned data, both
        // before any frame.
        no.onClick.Invoke();
        Assert.Equal(new[] { "no", "closed answer" }, calls);
        Frames(25);
        Assert.False(dlg.gameObject.activeSelf || blocker.blocksRaycasts || m.IsDialogOpened("Ask"));
        // Once the close finishes, the blocker is clear, the screens are usable and focus returns
        // to other.
        Assert.True(blocker.alpha == 0 && screens.interactable);
        Assert.Equal(other, events.currentSelectedGameObject);
    }

    [Fact]
    public void DialogRules_UnknownAndNullRefused_OkOnlyByDefault_SecondWaits_FocusFallsBack()
    {
        var m = Menu();
        Frames(25);
        var main = Find<DPScreenBase>(m, "Main");
        var dlg = Find<DPDialogBase>(m, "Ask");
        // An unknown name and null options are both logged, and nothing opens.
        m.ShowDialog("Nope", new DPDialogOptions("a", "b"), null);
        m.ShowDialog("Ask", null, null);
        Assert.True(Logged("Dialog not Registered: Nope") && Logged("Empty Options"));
        Assert.False(dlg.gameObject.activeSelf);
        var gone = Find<Button>(main, "Other").gameObject;
        // Two dialogs in a row: the second waits for the first to close.
        m.ShowDialog("Ask", new DPDialogOptions("First", "m"), gone);
        m.ShowDialog("Ask", new DPDialogOptions("Second", "m"), gone);
        Frames(25);
        var title = Find<TextMeshProUGUI>(dlg, "Title");
        Button yes = Find<Button>(dlg, "Yes");
        Assert.Equal("First", title.text);
        // Options with only a title and message show a single button labelled Ok.
        Assert.True(yes.gameObject.activeSelf && !Find<Button>(dlg, "No").gameObject.activeSelf && !Find<Button>(dlg, "Cancel").gameObject.activeSelf);
        Assert.Equal("Ok", yes.GetComponentInChildren<Text>().text);
        // The remembered selection is made inactive before closing, so focus falls back to Main's
        // defaultFirstSelected.
        gone.SetActive(false);
        yes.onClick.Invoke();
        // 45 frames cover the first dialog closing and the second opening.
        Frames(45);
        Assert.True(dlg.gameObject.activeSelf && title.text == "Second");
        yes.onClick.Invoke();
        Frames(25);
        Assert.False(dlg.gameObject.activeSelf);
        Assert.Equal(Find<Button>(main, "Start").gameObject, events.currentSelectedGameObject);
        main.defaultFirstSelected = null;
        Find<Button>(main, "Start").gameObject.SetActive(false);   // nothing left to focus: the selection is cleared
        m.ShowDialog("Ask", new DPDialogOptions("Third", "m"), null);
        Frames(25);
        yes.onClick.Invoke();
        Frames(25);
        Assert.False(dlg.gameObject.activeSelf);
        Assert.Null(events.currentSelectedGameObject);
    }

    [Fact]
    public void Tooltips_ShowBesideControlAndHideOnExitDeselectAndScreenClose()
    {
        var m = Menu();
        Frames(25);
        var main = Find<DPScreenBase>(m, "Main");
        var other = Find<DPTooltip>(main, "Other");
        other.textColor = Color.yellow;
        other.bgColor = Color.blue;
        var tips = m.transform.Find("Root/Tooltips");
        // Entering adds a tooltip under Root/Tooltips at once; 20 frames later it is faded in with
        // the control's colours.
        other.OnPointerEnter(null);
        Assert.Equal(1, tips.childCount);
        var tip = tips.GetChild(0);
        Frames(20);
        var label = tip.GetComponentInChildren<Text>();
        Assert.True(label.text == "Other tip" && label.color == Color.yellow && tip.GetComponentInChildren<Image>().color == Color.blue);
        Assert.Equal(1f, tip.GetComponent<CanvasGroup>().alpha);
        var c = new Vector3[4];
        ((RectTransform)other.transform).GetWorldCorners(c);
        // Corners come bottom-left, top-left, top-right, bottom-right, so halving c[2] + c[3]
        // gives the midpoint of the right edge, where the tip must sit.
        Assert.True(Vector3.Distance(tip.position, (c[2] + c[3]) * 0.5f) < 0.01f);
        other.OnPointerExit(null);
        Frames(20);
        Assert.Equal(0, tips.childCount);
        // Selecting the control shows the tip at once, and selecting another control removes it.
        events.SetSelectedGameObject(other.gameObject);
        Assert.Equal(1, tips.childCount);
        events.SetSelectedGameObject(Find<Button>(main, "Start").gameObject);
        Frames(20);
        Assert.Equal(0, tips.childCount);
        other.OnPointerEnter(null);
        other.gameObject.SetActive(false);            // disabled while hovered: no exit comes
        Frames(20);
        Assert.Equal(0, tips.childCount);
        other.gameObject.SetActive(true);
        other.OnPointerEnter(null);
        // Opening another screen also removes a hovered control's tip.
        m.ShowScreen("Options");
        Frames(20);
        Assert.Equal(0, tips.childCount);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void KeyRebinding_ShowsKeysWaitsForNextKeyBindsAndSaves()
    {
        // Up starts with UpArrow as primary and W as secondary.
        cInput.SetKey("Up", Keys.UpArrow, Keys.W);
        var screen = UI("Controls").AddComponent<DPScreenBase>();
        screen.EnableInteraction();
        var row = UI("Row", screen.transform).AddComponent<DPControlsActionTemplate>();
        row.textLabel = UI("Label", row.transform).AddComponent<TextMeshProUGUI>();
        row.btnPrimary = Btn("Primary", row.transform);
        var sec = UI("Secondary", row.transform);
        var s = UI("T", sec.transform).AddComponent<TextMeshProUGUI>();
        row.btnSecondary = sec.AddComponent<Button>();
        // The dictionary maps key names to display text; keys without an entry, like W, show their
        // own name.
        row.SetAction(new DPActionData { ActionName = "Up", DisplayLabel = "Move up" }, new Dictionary<string, string> { { "UpArrow", "Up Arrow" } }, screen);
        var p = row.btnPrimary.GetComponentInChildren<Text>();
        Assert.Equal(("Move up", "Up Arrow", "W"), (row.textLabel.text, p.text, s.text));
        // Clicking primary shows the waiting text and locks the screen until a key comes.
        row.btnPrimary.onClick.Invoke();
        Assert.True(p.text == "Waiting key..." && !screen.CanvasGroup.interactable);
        Frames(2);
        UnityHost.Press(KeyCode.K);
        Frames(1);
        // GetText("Up", 1) is the primary key. The binding is saved under SETTINGS-CINPUT as
        // "Up=K,W".
        Assert.True(p.text == "K" && cInput.GetText("Up", 1) == "K" && screen.CanvasGroup.interactable);
        Assert.Contains("Up=K,W", PlayerPrefs.GetString("SETTINGS-CINPUT"));
        row.btnSecondary.onClick.Invoke();
        Assert.Equal("Waiting key...", s.text);
        Frames(2);
        UnityHost.Press(KeyCode.UpArrow);
        Frames(1);
        // UpArrow shows through the dictionary as "Up Arrow", and primary keeps K; only the first
        // change logs "changed primary".
        Assert.True(s.text == "Up Arrow" && p.text == "K");
        Assert.Contains("Up=K,UpArrow", PlayerPrefs.GetString("SETTINGS-CINPUT"));
        Assert.Single(UnityHost.Logs, l => l.Contains("changed primary"));
    }

    static LoadSceneManager Loading(out TextMeshProUGUI text, out Image bar, out CanvasGroup loading, out CanvasGroup press)
    {
        // Loading "Next" creates NextRoot, so the test can see when the scene arrives.
        UnityHost.RegisterScene("Next", () => new GameObject("NextRoot"));
        var ui = UI("LoadingUI");
        var lm = ui.AddComponent<LoadSceneManager>();
        Set(lm, "textLoadingPercentage", text = UI("Pct", ui.transform).AddComponent<TextMeshProUGUI>());
        Set(lm, "sliderProgress", bar = UI("Bar", ui.transform).AddComponent<Image>());
        Set(lm, "loadingGroup", loading = UI("Loading", ui.transform).AddComponent<CanvasGroup>());
        Set(lm, "pressKeyGroup", press = UI("Press", ui.transform).AddComponent<CanvasGroup>());
        Frames(1);
        return lm;
    }

    [Fact]
    public void LoadingScreen_ProgressFollowsLoadThenFadesOutAndActivates()
    {
        var lm = Loading(out var text, out var bar, out var loading, out var press);
        Assert.True(loading.alpha == 0 && press.alpha == 0);
        DPLoadScreen.Instance.LoadLevel("Next");
        var seen = new List<string>();
        for (int i = 0; i < 6; i++)
        {
            Frames(1);
            seen.Add(text.text);
        }
        // Progress climbs in thirds, 33, 67 and 100, within six frames.
        Assert.Contains("Loading: 33", seen);
        Assert.Contains("Loading: 67", seen);
        Assert.True(text.text == "Loading: 100" && bar.fillAmount == 1);
        var fx = Get<DPTransition>(DPTransitionManager.Instance, "transition");
        Frames(30);
        Assert.InRange(fx.Fade.value, 0.2f, 0.9f);
        // Thirty frames in, the fade is part way and the new scene not yet there; 40 frames later
        // NextRoot exists, the manager is gone with the old scene and the fade is full.
        Assert.True(GameObject.Find("NextRoot") == null && lm != null);
        Frames(40);
        Assert.NotNull(GameObject.Find("NextRoot"));
        Assert.True(lm == null && fx.Fade.value == 1);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void ManualLoad_ShowsPressKeyAndWaitsForAnyKey()
    {
        Loading(out _, out _, out var loading, out var press);
        // Passing true makes the load wait for a key once ready.
        DPLoadScreen.Instance.LoadLevel("Next", true);
        Frames(1);
        UnityHost.Press(KeyCode.Space);               // before the load is ready: ignored
        Frames(180);
        // After 180 frames the press-key group is shown, the loading group hidden, and the scene
        // still not activated.
        Assert.True(press.alpha == 1 && loading.alpha == 0);
        Assert.Null(GameObject.Find("NextRoot"));
        UnityHost.Press(KeyCode.Space);
        Frames(70);
        Assert.NotNull(GameObject.Find("NextRoot"));
    }

    [Fact]
    public void AdditiveScenes_LoadUnloadAndReloadWithEventsProgressAndCallbacks()
    {
        UnityHost.RegisterScene("Extra", () => new GameObject("ExtraRoot"));
        var keep = new GameObject("Keep");
        var add = DPLoadScreenAdditive.Instance;
        var log = new List<string>();
        var progress = new List<int>();
        add.OnStartLoadEventAdditive += () => log.Add("start");
        add.OnEndLoadEventAdditive += () => log.Add("end");
        add.LoadLevel("Extra", () => log.Add("done"));
        // start fires inside LoadLevel; end and then the callback follow within eight frames.
        Assert.Equal(new[] { "start" }, log);
        for (int i = 0; i < 8; i++)
        {
            Frames(1);
            progress.Add(add.Progress);
        }
        Assert.Equal(new[] { "start", "end", "done" }, log);
        // Progress is sampled each frame and must pass through 30, 60 and 90.
        Assert.True(progress.Contains(30) && progress.Contains(60) && progress.Contains(90));
        var first = GameObject.Find("ExtraRoot");
        Assert.NotNull(first);
        add.ReloadLevel("Extra", () => log.Add("reloaded"));
        Frames(10);
        // Reload swaps in a fresh root and runs its callback once.
        Assert.True(first == null && GameObject.Find("ExtraRoot") != null);
        Assert.Equal(new[] { "start", "end", "done", "reloaded" }, log);
        add.UnloadLevel("Extra", () => log.Add("unloaded"));
        Frames(5);
        // Unloading removes only the additive scene's root, and Keep stays.
        Assert.True(GameObject.Find("ExtraRoot") == null && keep != null && log.Last() == "unloaded");
    }

    [Fact]
    public void TransitionManager_FadeOutFadeInAndFlashDriveTheEffect()
    {
        var tm = DPTransitionManager.Instance;
        bool done = false;
        // A 0.5 s fade to red after a 0.25 s delay, with a callback at the end.
        tm.CreateFadeOut(0.5f, Color.red, () => done = true, 0.25f);
        var fx = Get<DPTransition>(tm, "transition");
        Assert.True(fx.enabled.value && fx.Color.value == Color.red);
        Frames(12);
        // At 12 frames Fade is still 0, within the delay; at 30 it is part way with no callback;
        // at 50 it is full and the callback has run.
        Assert.Equal(0f, fx.Fade.value);
        Frames(18);
        Assert.InRange(fx.Fade.value, 0.2f, 0.9f);
        Assert.False(done);
        Frames(20);
        Assert.True(done && fx.Fade.value == 1);
        tm.CreateFadeIn(0.5f);
        Frames(35);
        Assert.Equal(0f, fx.Fade.value);
        // A one-second linear flash is near its peak after 31 frames and back to 0 after 62.
        tm.CreateScreenFlash(1f, Color.white, Ease.Linear);
        Frames(31);
        Assert.InRange(fx.Fade.value, 0.9f, 1f);
        Assert.Equal(Color.white, fx.Color.value);
        Frames(31);
        Assert.Equal(0f, fx.Fade.value);
        done = false;
        // A null colour is expected to give black. A fade-in started mid fade-out means the
        // callback never runs and Fade ends at 0.
        tm.CreateFadeOut(1f, null, () => done = true);
        Frames(30);
        tm.CreateFadeIn(0.2f);
        Frames(90);
        Assert.True(!done && fx.Color.value == Color.black && fx.Fade.value == 0);
    }
}
