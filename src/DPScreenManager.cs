/*
 * Runs the game's UI from one canvas: it builds a Root hierarchy with layers for screens, a
 * blocker, dialogs and tooltips, then spawns one hidden copy of every prefab in the screen list
 * asset. Awake then opens the start screen. Only one screen is open at a time, so showing a screen
 * first hides the current one. Dialogs sit above the screens while a blocker disables input to the
 * screens. Coroutines poll the currentlyOpeningScreen and currentlyOpeningDialog flags once per
 * frame, so requests run one after another. Selection is restored whenever a screen or dialog
 * finishes showing or closing, and open tooltips are hidden whenever either one closes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof (EventPreventDeselection))]
public partial class DPScreenManager : MonoBehaviour
{
	#region INSTANCE

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; a second manager's Awake would overwrite it.
	/// </summary>
	static DPScreenManager instance;
	public static DPScreenManager Instance { get { return instance; } }

	#endregion

	#region FIELDS

	//Event Management References
	EventPreventDeselection eventPreventDeselection;

	//Canvas References
	RectTransform rectTransform;
	Canvas canvas;
	CanvasScaler canvasScaler;
	GraphicRaycaster graphicRaycaster;

	//Root References
	Transform rootGameObject;
	RectTransform rootRect;
	CanvasGroup rootCanvasGroup;
	Transform screensRootGameObject;
	RectTransform screensRootRect;
	CanvasGroup screensRootCanvasGroup;
	Transform screenBlockerGameObject;
	RectTransform screenBlockerRect;
	CanvasGroup screenBlockerCanvasGroup;
	DPScreenBlocker screenBlocker;
	Transform tooltipsGameObject;
	RectTransform tooltipsRect;
	CanvasGroup tooltipsCanvasGroup;
	Transform dialogsRootGameObject;
	RectTransform dialogsRootRect;
	CanvasGroup dialogsRootCanvasGroup;

	//Data References
	[SerializeField]
	[Expandable]
	DPScreenList ScreenListFile;
	Dictionary<string, DPScreenBase> screensDict = new Dictionary<string, DPScreenBase>();
	Dictionary<string, DPDialogBase> dialogsDict = new Dictionary<string, DPDialogBase>();

	/// <summary>
	/// The list entry whose prefab is the asset's StartScreen; if several entries match, the last
	/// one wins, and if none do, nothing opens on Awake.
	/// </summary>
	DPScreenData startScreen;

	[SerializeField]
	Sprite blockSprite;

	[Header("Screen Blocker Settings")]
	[SerializeField]
	Color blockColor = new Color (0, 0, 0, 0.5f);

	//Spawned References
	Dictionary<string, RegisteredScreen> registeredScreens = new Dictionary<string, RegisteredScreen>();
	/// <summary>
	/// Live instances, keyed by the same names as screensDict and dialogsDict; OpenScreen and
	/// OpenDialog look names up here after the coroutines have checked the prefab dictionaries.
	/// </summary>
	Dictionary<string, RegisteredDialog> registeredDialogs = new Dictionary<string, RegisteredDialog>();

	/// <summary>
	/// lastSelected holds the object passed in when this screen was closed, so reopening the screen
	/// can restore that selection.
	/// </summary>
	class RegisteredScreen
	{
		public string name;
		public DPScreenBase screen;
		public RectTransform rectTransform;
		public GameObject lastSelected;

		public RegisteredScreen (string name, DPScreenBase screen, RectTransform rectTransform)
		{
			this.name = name;
			this.screen = screen;
			this.rectTransform = rectTransform;
		}
	}

	class RegisteredDialog
	{
		public string name;
		public DPDialogBase screen;
		public RectTransform rectTransform;

		public RegisteredDialog (string name, DPDialogBase screen, RectTransform rectTransform)
		{
			this.name = name;
			this.screen = screen;
			this.rectTransform = rectTransform;
		}
	}

	#region Management References

	/// <summary>
	/// Set as a screen begins showing and cleared as its hide begins, so IsScreenOpened is true
	/// during the show transition and false during the hide.
	/// </summary>
	RegisteredScreen lastOpenedScreen;
	/// <summary>
	/// Cleared only in OpenScreen's show-completion callback, so a queued open waits until the
	/// previous show has fully finished.
	/// </summary>
	bool currentlyOpeningScreen = false;

	RegisteredDialog lastOpenedDialog;
	/// <summary>
	/// Stays true for the whole time a dialog is open and clears only after its hide finishes, so a
	/// second ShowDialog waits until the first dialog is closed.
	/// </summary>
	bool currentlyOpeningDialog = false;

	#endregion

	#region Tooltips

	[Header("Tooltip Settings")]
	[SerializeField]
	GameObject UITooltipTemplate;

	List<GameObject> activeTooltips = new List<GameObject> ();

	#endregion

	#endregion

	#region MONOBEHAVIOUR

	/// <summary>
	/// The order matters: Initialize must create ScreensRoot and DialogsRoot before spawning
	/// parents the clones to them. If the list asset is missing, PopulateData returns early, the
	/// dictionaries stay empty and nothing is spawned or opened.
	/// </summary>
	void Awake ()
	{
		instance = this;
		Initialize ();
		PopulateData ();
		SpawnScreens ();
		SpawnDialogs ();
		OpenStartScreen ();
	}

	void OnDestroy ()
	{
		instance = null;

	}

	#endregion

	/// <summary>
	/// ScreensList and DialogsList must be non-null, or the foreach throws. A repeated ScreenName
	/// makes Dictionary.Add throw, which stops Awake before anything is spawned.
	/// </summary>
	void PopulateData ()
	{
		if (ScreenListFile == null) {
			Debug.LogError ("Empty Screen List File!!");
			return;
		}

		Debug.Log ("Input Screen List File: " + ScreenListFile);

		screensDict = new Dictionary<string, DPScreenBase> ();
		foreach (var s in ScreenListFile.ScreensList) {
			screensDict.Add (s.ScreenName, s.UIPrefab);

			// This compares prefab references, so the start screen must be the same asset that is
			// listed in ScreensList.
			if (ScreenListFile.StartScreen == s.UIPrefab)
				startScreen = s;

		}

		dialogsDict = new Dictionary<string, DPDialogBase> ();
		foreach (var d in ScreenListFile.DialogsList) {
			dialogsDict.Add (d.ScreenName, d.UIPrefab);
		}
	}

	/// <summary>
	/// Each clone is stretched over ScreensRoot, deactivated and made non-interactive, then
	/// registered under its list name. The prefab must carry a DPScreenBase and a RectTransform.
	/// </summary>
	void SpawnScreens ()
	{
		foreach (var s in screensDict.Keys) {
			var new_screen = Instantiate (screensDict [s].gameObject);
			var new_screenBase = new_screen.GetComponent<DPScreenBase> ();
			var new_screenRect = new_screen.GetComponent<RectTransform> ();

			new_screenRect.SetAndStretchToParentSize (screensRootRect);
			new_screenRect.transform.SetAsLastSibling ();
			new_screen.SetActive (false);

			new_screenBase.DisableInteration ();

			var registeredScreen = new RegisteredScreen (s, new_screenBase, new_screenRect);
			registeredScreens.Add (s, registeredScreen);
		}
	}

	/// <summary>
	/// Same steps as SpawnScreens, but under DialogsRoot and with DPDialogBase.
	/// </summary>
	void SpawnDialogs ()
	{
		foreach (var d in dialogsDict.Keys) {
			var new_screen = Instantiate (dialogsDict [d].gameObject);
			var new_screenBase = new_screen.GetComponent<DPDialogBase> ();
			var new_screenRect = new_screen.GetComponent<RectTransform> ();

			new_screenRect.SetAndStretchToParentSize (dialogsRootRect);
			new_screenRect.transform.SetAsLastSibling ();
			new_screen.SetActive (false);

			new_screenBase.DisableInteration ();

			var registeredDialog = new RegisteredDialog (d, new_screenBase, new_screenRect);
			registeredDialogs.Add (d, registeredDialog);
		}
	}

	void OpenStartScreen ()
	{
		if (startScreen != null)
			ShowScreen (startScreen.ScreenName);
	}

	/// <summary>
	/// Each child of Root is found by name or created, then its CanvasGroup is forced to a known
	/// state. Screens and dialogs accept input; the blocker starts invisible and click-through;
	/// tooltips are visible but never take input. When all four are created here, each goes last
	/// among its siblings, so later layers draw over earlier ones.
	/// </summary>
	void Initialize ()
	{
		rectTransform = GetComponent<RectTransform> ();
		canvas = GetComponent<Canvas> ();
		canvasScaler = GetComponent<CanvasScaler> ();
		graphicRaycaster = GetComponent<GraphicRaycaster> ();

		eventPreventDeselection = GetComponent<EventPreventDeselection> ();

		#region Initialize Root

		// Transform.Find with a plain name searches direct children only, so Root must sit
		// immediately under this object.
		rootGameObject = transform.Find ("Root");
		if (rootGameObject == null) {
			GameObject new_root = new GameObject ("Root");
			new_root.layer = gameObject.layer;

			rootRect = new_root.AddComponent<RectTransform> ();
			rootRect.SetAndStretchToParentSize (rectTransform);
			rootRect.transform.SetAsLastSibling ();
			rootGameObject = rootRect.transform;
		}

		// The lookup is repeated after the creation branch so a found Root and a new one follow
		// the same path.
		rootRect = rootGameObject.GetComponent<RectTransform> ();
		rootCanvasGroup = rootGameObject.GetComponent<CanvasGroup> ();
		if (rootCanvasGroup == null) {
			rootCanvasGroup = rootGameObject.gameObject.AddComponent<CanvasGroup> ();
		}

		rootCanvasGroup.alpha = 1;
		rootCanvasGroup.interactable = true;
		rootCanvasGroup.blocksRaycasts = true;

		screensRootGameObject = rootGameObject.Find ("ScreensRoot");
		if (screensRootGameObject == null) {
			GameObject new_screensRoot = new GameObject ("ScreensRoot");
			new_screensRoot.layer = gameObject.layer;

			RectTransform newScreensRootRect = new_screensRoot.AddComponent<RectTransform> ();
			newScreensRootRect.SetAndStretchToParentSize (rootRect);
			newScreensRootRect.transform.SetAsLastSibling ();
			screensRootGameObject = newScreensRootRect.transform;
		}

		screensRootRect = screensRootGameObject.GetComponent<RectTransform> ();
		screensRootCanvasGroup = screensRootGameObject.GetComponent<CanvasGroup> ();
		if (screensRootCanvasGroup == null) {
			screensRootCanvasGroup = screensRootGameObject.gameObject.AddComponent<CanvasGroup> ();
		}

		screensRootCanvasGroup.alpha = 1;
		screensRootCanvasGroup.interactable = true;
		screensRootCanvasGroup.blocksRaycasts = true;

		screenBlockerGameObject = rootGameObject.Find ("ScreensBlocker");
		if (screenBlockerGameObject == null) {
			GameObject new_screenBlocker = new GameObject ("ScreensBlocker");
			new_screenBlocker.layer = gameObject.layer;

			RectTransform new_screenBlockerRect = new_screenBlocker.AddComponent<RectTransform> ();
			new_screenBlockerRect.SetAndStretchToParentSize (rootRect);
			new_screenBlockerRect.transform.SetAsLastSibling ();
			screenBlockerGameObject = new_screenBlockerRect.transform;
		}

		screenBlockerRect = screenBlockerGameObject.GetComponent<RectTransform> ();
		screenBlockerCanvasGroup = screenBlockerGameObject.GetComponent<CanvasGroup> ();
		if (screenBlockerCanvasGroup == null) {
			screenBlockerCanvasGroup = screenBlockerGameObject.gameObject.AddComponent<CanvasGroup> ();
		}

		screenBlockerCanvasGroup.alpha = 0;
		screenBlockerCanvasGroup.interactable = false;
		screenBlockerCanvasGroup.blocksRaycasts = false;

		var screenBlocker_image = screenBlockerGameObject.GetComponent<Image> ();
		if (screenBlocker_image == null) {
			screenBlocker_image = screenBlockerGameObject.gameObject.AddComponent<Image> ();
		}
		screenBlocker_image.sprite = blockSprite;
		screenBlocker_image.color = blockColor;
		// Once the blocker's canvas group allows raycasts, this image catches clicks aimed at the
		// screens underneath it.
		screenBlocker_image.raycastTarget = true;

		screenBlocker = screenBlockerGameObject.GetComponent<DPScreenBlocker> ();
		if (screenBlocker == null) {
			screenBlocker = screenBlockerGameObject.gameObject.AddComponent<DPScreenBlocker> ();
		}

		dialogsRootGameObject = rootGameObject.Find ("DialogsRoot");
		if (dialogsRootGameObject == null) {
			GameObject new_root = new GameObject ("DialogsRoot");
			new_root.layer = gameObject.layer;

			var new_rect = new_root.AddComponent<RectTransform> ();
			new_rect.SetAndStretchToParentSize (rootRect);
			new_rect.transform.SetAsLastSibling ();
			dialogsRootGameObject = new_rect.transform;
		}

		dialogsRootRect = dialogsRootGameObject.GetComponent<RectTransform> ();
		dialogsRootCanvasGroup = dialogsRootGameObject.GetComponent<CanvasGroup> ();
		if (dialogsRootCanvasGroup == null) {
			dialogsRootCanvasGroup = dialogsRootGameObject.gameObject.AddComponent<CanvasGroup> ();
		}

		dialogsRootCanvasGroup.alpha = 1;
		dialogsRootCanvasGroup.interactable = true;
		dialogsRootCanvasGroup.blocksRaycasts = true;

		tooltipsGameObject = rootGameObject.Find ("Tooltips");
		if (tooltipsGameObject == null) {
			GameObject new_tooltips = new GameObject ("Tooltips");
			new_tooltips.layer = gameObject.layer;

			var new_rect = new_tooltips.AddComponent<RectTransform> ();
			new_rect.SetAndStretchToParentSize (rootRect);
			new_rect.transform.SetAsLastSibling ();
			tooltipsGameObject = new_rect.transform;
		}

		tooltipsRect = tooltipsGameObject.GetComponent<RectTransform> ();
		tooltipsCanvasGroup = tooltipsGameObject.GetComponent<CanvasGroup> ();
		if (tooltipsCanvasGroup == null) {
			tooltipsCanvasGroup = tooltipsGameObject.gameObject.AddComponent<CanvasGroup> ();
		}

		tooltipsCanvasGroup.alpha = 1;
		// Tooltips block no raycasts, so they never swallow clicks meant for the controls under
		// them.
		tooltipsCanvasGroup.interactable = false;
		tooltipsCanvasGroup.blocksRaycasts = false;

		#endregion

	}

	/// <summary>
	/// eventPreventDeselection is switched on here and off in HideScreen. An unregistered name is
	/// only logged by the coroutine.
	/// </summary>
	public void ShowScreen (string name, GameObject lastSelected = null)
	{

		eventPreventDeselection.enabled = true;
		StartCoroutine (OpenScreenCoroutine (name, lastSelected));
	}

	public bool IsScreenOpened (string name)
	{
		if (lastOpenedScreen == null)
			return false;

		return lastOpenedScreen.name == name;
	}

	public void HideScreen (GameObject lastSelected = null)
	{
		if (lastOpenedScreen != null) {
			lastOpenedScreen.screen.DisableInteration ();
			eventPreventDeselection.enabled = false;
			CloseScreen (lastOpenedScreen, lastSelected, () => {

			});
		}

	}

	/// <summary>
	/// Example: ShowScreen("A") and then ShowScreen("B") in the same frame. A sets the flag and
	/// opens at once. B re-checks the flag every frame until A's show completes, then hides A and
	/// opens B.
	/// </summary>
	IEnumerator OpenScreenCoroutine (string name, GameObject lastSelected = null)
	{
		if (!screensDict.ContainsKey (name)) {
			Debug.Log ("Screen not Registered: " + name);
			yield break;
		}

		// Coroutines resume one after another, so once the flag clears, the first waiter sets it
		// again before the next one re-checks.
		while (currentlyOpeningScreen)
			yield return null;
		
		currentlyOpeningScreen = true;
		if (lastOpenedScreen != null) {
			lastOpenedScreen.screen.DisableInteration ();
			// lastSelected is stored on the screen being closed, not on the one being opened.
			CloseScreen (lastOpenedScreen, lastSelected, () => {
				OpenScreen (name);
			});
		} else {
			OpenScreen (name);
		}
	}

	/// <summary>
	/// Clearing lastOpenedScreen before the hide means a quick reopen sees no current screen. The
	/// GameObject is deactivated only after the transition, and then null is passed to SetSelected.
	/// </summary>
	void CloseScreen (RegisteredScreen screen, GameObject lastSelected, Action OnComplete)
	{
		if (screen == null)
			return;

		CloseActiveTooltips ();

		screen.lastSelected = lastSelected;
		lastOpenedScreen = null;
		screen.screen.Hide (() => {
			screen.screen.gameObject.SetActive (false);
			SetSelected (null);

			if (OnComplete != null)
				OnComplete ();
		});
	}

	/// <summary>
	/// The screen is moved to the front and kept non-interactive while it shows. First selection
	/// priority: the object remembered from its last close, then defaultFirstSelected, then the
	/// first active interactable Selectable.
	/// </summary>
	void OpenScreen (string name)
	{
		var newScreenBase = registeredScreens [name].screen;
		var newScreenRect = registeredScreens [name].rectTransform;
		var newScreenGameObject = registeredScreens [name].screen.gameObject;
		newScreenRect.SetAndStretchToParentSize (screensRootRect);
		newScreenRect.transform.SetAsLastSibling ();
		newScreenGameObject.SetActive (true);
		newScreenBase.DisableInteration ();

		lastOpenedScreen = registeredScreens [name]; 
		newScreenBase.Show (() => {
			newScreenBase.EnableInteraction ();

			GameObject firstSelected = registeredScreens [name].lastSelected != null ? registeredScreens [name].lastSelected :
				registeredScreens [name].screen.defaultFirstSelected != null ? registeredScreens [name].screen.defaultFirstSelected.gameObject :
				FindFirstEnabledSelectable (newScreenRect.gameObject);
			
			SetSelected (firstSelected);
			currentlyOpeningScreen = false;
		});
	}

	/// <summary>
	/// Null options are rejected here; unlike ShowScreen, this leaves eventPreventDeselection
	/// untouched.
	/// </summary>
	public void ShowDialog (string name, DPDialogOptions dialogOptions, GameObject lastSelected, Action<object> OnCloseDialog = null)
	{
		if (dialogOptions == null) {
			Debug.Log ("Empty Options");
			return;
		}
		StartCoroutine (OpenDialogCoroutine (name, dialogOptions, lastSelected, OnCloseDialog));
	}

	public bool IsDialogOpened (string name)
	{
		if (lastOpenedDialog == null)
			return false;

		return lastOpenedDialog.name == name;
	}

	IEnumerator OpenDialogCoroutine (string name, DPDialogOptions dialogOptions, GameObject lastSelected = null, Action<object> OnCloseDialog = null)
	{
		if (!dialogsDict.ContainsKey (name)) {
			Debug.Log ("Dialog not Registered: " + name);
			yield break;
		}

		while (currentlyOpeningDialog)
			yield return null;

		currentlyOpeningDialog = true;
		OpenDialog (name, dialogOptions, lastSelected, OnCloseDialog);
	}



	/// <summary>
	/// Screens are blocked before the show starts. On close, the steps run in this order: the
	/// caller's handler gets returnedData, screens are unblocked, the dialog is disabled and
	/// hidden, and then the flag is released and the screen's selection restored.
	/// </summary>
	void OpenDialog (string name, DPDialogOptions dialogOptions, GameObject lastSelected = null, System.Action<object> OnCloseDialog = null)
	{
		var newDialogBase = registeredDialogs [name].screen;
		var newDialogRect = registeredDialogs [name].rectTransform;
		var newDialogGameObject = registeredDialogs [name].screen.gameObject;
		newDialogRect.SetAndStretchToParentSize (dialogsRootRect);
		newDialogRect.transform.SetAsLastSibling ();
		newDialogGameObject.SetActive (true);
		newDialogBase.DisableInteration ();

		lastOpenedDialog = registeredDialogs [name]; 

		BlockScreens ();

		newDialogBase.ShowDialog (dialogOptions, () => {
			newDialogBase.EnableInteraction ();

			GameObject firstSelected = newDialogBase.defaultFirstSelected != null ? newDialogBase.defaultFirstSelected.gameObject :
				FindFirstEnabledSelectable (newDialogBase.gameObject);
   
			SetSelected (firstSelected);
		}, (dialog) => {
			// This runs while the dialog is still visible, before its hide transition starts.
			if (OnCloseDialog != null)
				OnCloseDialog (dialog.returnedData);

			UnblockScreens ();

			newDialogBase.DisableInteration ();
			CloseDialog (registeredDialogs [name], () => {
				
				currentlyOpeningDialog = false;

				if(lastOpenedScreen != null){

					// Fallback order: the caller's lastSelected if still active in the hierarchy,
					// then the screen's remembered selection, then its first enabled Selectable,
					// then defaultFirstSelected. Here defaultFirstSelected comes last, unlike in
					// OpenScreen.
					GameObject firstSelected = (lastSelected != null && lastSelected.activeInHierarchy) ? lastSelected :
						(lastOpenedScreen.lastSelected != null) ? lastOpenedScreen.lastSelected :
						FindFirstEnabledSelectable (lastOpenedScreen.screen.gameObject );

					if(firstSelected == null && lastOpenedScreen.screen.defaultFirstSelected != null)
						firstSelected = lastOpenedScreen.screen.defaultFirstSelected.gameObject;

					// With none of them, the selection is cleared.
					Debug.Log( "Last Selected: " + (firstSelected != null ? firstSelected.name : "none") );

					SetSelected (firstSelected);
				}else {
					Debug.Log("no last opened screen");
				}
			});
		});
	}

	void CloseDialog (RegisteredDialog dialog, Action OnComplete)
	{
		if (dialog == null)
			return;

		CloseActiveTooltips ();

		lastOpenedDialog = null;
		dialog.screen.Hide (() => {
			dialog.screen.gameObject.SetActive (false);

			if (OnComplete != null)
				OnComplete ();
		});
	}

	/// <summary>
	/// Turning off interactable on ScreensRoot stops its controls from being clicked or selected
	/// even if raycasts reach them; the overlay itself is left to DPScreenBlocker.
	/// </summary>
	void BlockScreens ()
	{
		screenBlocker.BlockScreens ();
		screensRootCanvasGroup.interactable = false;
	}

	void UnblockScreens ()
	{
		screenBlocker.UnblockScreens ();
		screensRootCanvasGroup.interactable = true;
	}

	#region Tooltips

	/// <summary>
	/// Returns null for an empty message or a missing template. The tooltip is anchored at the
	/// middle of the target's right edge, or its left edge when invertSide is set. For example,
	/// world corners spanning x 100–300 and y 50–90 give (300,70), or (100,70) when inverted.
	/// </summary>
	public GameObject ShowTooltip (Transform gameobjectTransform, string msg, Color textColor, Color bgColor, Vector2 offset, bool invertSide = false)
	{
		if (String.IsNullOrEmpty (msg))
			return null;

		if (UITooltipTemplate == null) {
			return null;
		}
  
		var gameObjectRect = gameobjectTransform.GetComponent<RectTransform> ();
		Vector2 pos = Vector2.zero;

		Vector3[] worldCorners = new Vector3[4];
		gameObjectRect.GetWorldCorners (worldCorners);

		Vector3 worldDefaultPos = invertSide ? ((worldCorners [0] + worldCorners [1]) * .5f) : ((worldCorners [2] + worldCorners [3]) * .5f);
		// The point goes to screen space through canvas.worldCamera and then into Tooltips-local
		// space, so the offset is added in that layer's units.
		Vector3 screenDefaultPos = canvas.worldCamera.WorldToScreenPoint (worldDefaultPos);
		RectTransformUtility.ScreenPointToLocalPointInRectangle (tooltipsRect, screenDefaultPos, canvas.worldCamera, out pos);

		GameObject newTooltip = Instantiate (UITooltipTemplate);
		newTooltip.SetActive (true);
		newTooltip.transform.SetParent (tooltipsGameObject, false);
		RectTransform newTooltipRect = newTooltip.GetComponent<RectTransform> ();
		// A pivot x of 0 makes the tooltip extend rightward from the anchor point; a pivot x of 1
		// makes it extend leftward, away from the target.
		newTooltipRect.pivot = new Vector2 (invertSide ? 1 : 0, .5f);
		newTooltipRect.anchoredPosition = pos + offset;
		newTooltip.transform.SetAsLastSibling ();

		newTooltip.GetComponent<DPTooltipBase> ().Show (msg, textColor, bgColor, () => {

		});

		activeTooltips.Add (newTooltip);
		return newTooltip;
	}

	/// <summary>
	/// The object is removed from the list before its hide starts and destroyed after it ends. An
	/// object without DPTooltipBase stays in the list and is not destroyed.
	/// </summary>
	public void HideTooltip (GameObject go)
	{
		var tooltip = go.GetComponent<DPTooltipBase> ();
		if (tooltip != null) {
			activeTooltips.Remove (go);
			tooltip.Hide (() => {
				Destroy (go);
			});
		}
	}

	void CloseActiveTooltips ()
	{
		// The loop walks backwards because HideTooltip removes entries from activeTooltips while
		// the loop runs; a forward index would skip items.
		for (int i = activeTooltips.Count - 1; i >= 0; i--) {
			HideTooltip (activeTooltips [i]);
		}
	}

	#endregion

	/// <summary>
	/// Inactive children are fetched too but filtered by IsActive. The result is the first match in
	/// hierarchy order, which can be the root object itself, or null if nothing matches.
	/// </summary>
	static GameObject FindFirstEnabledSelectable (GameObject gameObject)
	{
		GameObject go = null;
		var selectables = gameObject.GetComponentsInChildren<Selectable> (true);
		foreach (var selectable in selectables) {
			if (selectable.IsActive () && selectable.IsInteractable ()) {
				go = selectable.gameObject;
				break;
			}
		}

		return go;
	}
}
