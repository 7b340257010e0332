/*
 * Switches the game between its main screens, spawns dialogs over them and runs animated screen
 * transitions. ShowScreen either swaps screens at once or, for Smoke and DropToEarth, records the
 * target and starts an overlay animation. The overlay animators report state exits to
 * HandleOnExit, which performs the real swap when "Transition In" ends and clears inTransition
 * when "Transition Out" ends. A dialog counts as open while it is a child of _dialogContainer, and
 * closing the last such dialog hides the overlay and reactivates the current screen. Initialize
 * wires the animator callbacks, so transitions can only complete after it has run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ScreenManager : ElriNix.EtSingletonComponent<ScreenManager>, IAnimatorStateCallback
{
	/// <summary>
	/// Time in Seconds until welcome back
	/// </summary>
	private const int RESUME_WELCOME_BACK_TIME = 3600;

	/// <summary>
	/// Receives the screen being left and the screen being entered.
	/// </summary>
	public delegate void ScreenTransitionAction( ScreenID previousScreenID, ScreenID currentScreenID );
	public event ScreenTransitionAction onScreenTransitionStarted;
	/// <summary>
	/// Raised only by the immediate swap path of ShowScreen, so for animated transitions it fires
	/// when the screen swaps mid-animation, not when the overlay has finished.
	/// </summary>
	public event ScreenTransitionAction onScreenTransitionFinished;

	/// <summary>
	/// Raised by both SpawnDialog overloads, including for dialogs placed in a custom container.
	/// </summary>
	public event System.Action onDialogOpened;
	public event System.Action onDialogClosed;

	/// <summary>
	/// None swaps screens immediately; the other two play an overlay animation and swap in the
	/// middle of it.
	/// </summary>
	public enum ScreenTransitionType
	{
		None,
		Smoke,
		DropToEarth
	}

	[SerializeField]
	private Transform					_backgound;
	[SerializeField]
	private QuestForBuds.BackgroundView	_backgroundView;

	// Main screen groups
	[SerializeField]
	private ScreenBase					_storeScreen;
	[SerializeField]
	private ScreenBase					_strainsScreen;
	[SerializeField]
	private PlantsScreen				_plantsScreen;
	[SerializeField]
	private ScreenBase					_hydrosScreen;
	[SerializeField]
	private ScreenBase					_carsScreen;
	[SerializeField]
	private ScreenBase					_trimmersScreen;
	[SerializeField]
	private ScreenBase					_crateOpeningScreen;
	[SerializeField]
	private ScreenBase					_questScreen;
	[SerializeField]
	private ScreenBase					_settingsScreen;

	// Hud
	[SerializeField]
	private GameObject					_hud;
	[SerializeField]
	private QuestForBuds.TopHudView		_topHudView;

	// Dialogs
	[SerializeField]
	private Transform					_dialogContainer;
	[SerializeField]
	private List<DialogLookupEntry>		_dialogList;

	// Overlay
	[SerializeField]
	private GameObject					_overlay;
	[SerializeField]
	private Animator					_smokeOverlay;
	[SerializeField]
	private Animator					_dropToEarthOverlay;
	/// <summary>
	/// Tinted with the character's top sky color before each drop-to-earth transition; it keeps its
	/// previous color when there is no character.
	/// </summary>
	[SerializeField]
	private Image						_dropToEarthBottomGradient;

	private Dictionary<string, GameObject>	_dialogPrefabsDict;
	/// <summary>
	/// Target of a pending animated transition, read when the overlay's "Transition In" state exits
	/// and then reset to None.
	/// </summary>
	private ScreenID					_nextScreenId;

	public QuestForBuds.BackgroundView backgroundView
	{
		get { return _backgroundView; }
	}
	public ScreenBase storeScreen
	{
		get { return _storeScreen; }
	}
	public ScreenBase strainsScreen
	{
		get { return _strainsScreen; }
	}
	public PlantsScreen plantsScreen
	{
		get { return _plantsScreen; }
	}
	public ScreenBase hydrosScreen
	{
		get { return _hydrosScreen; }
	}
	public ScreenBase carsScreen
	{
		get { return _carsScreen; }
	}
	public ScreenBase trimmersScreen
	{
		get { return _trimmersScreen; }
	}
	public ScreenBase crateOpeningScreen
	{
		get { return _crateOpeningScreen; }
	}
	public ScreenBase questScreen
	{
		get { return _questScreen; }
	}
	public ScreenBase settingsScreen
	{
		get { return _settingsScreen; }
	}
	public Transform dialogContainer
	{
		get { return _dialogContainer; }
	}

	/// <summary>
	/// Built once and cached, so later changes to _dialogList are not picked up. A duplicate entry
	/// name makes ToDictionary throw ArgumentException on that first access, and a null name makes
	/// it throw ArgumentNullException.
	/// </summary>
	private Dictionary<string, GameObject> dialogsLookup
	{
		get 
		{
			if ( _dialogPrefabsDict == null )
			{
				_dialogPrefabsDict = _dialogList.ToDictionary( x => x.name, x => x.prefab );
			}

			return _dialogPrefabsDict;
		}
	}

	public bool isDialogOpen
	{
		// Counts only children of _dialogContainer; dialogs spawned into a caller-supplied
		// container are not included.
		get { return _dialogContainer.childCount > 0; }
	}

	public ScreenID currentScreenID
	{
		get; private set;
	}

	public ScreenID previousScreenID
	{
		get; private set;
	}

	public bool isInitialized
	{
		get; protected set;
	}

	/// <summary>
	/// True from an animated ShowScreen call until the overlay's "Transition Out" state exits;
	/// immediate swaps never set it.
	/// </summary>
	public bool inTransition
	{
		get; protected set; 
	}

	protected override void Awake()
	{
		base.Awake();

		if ( _backgound != null )
		{
			// hack for issue with Plants getting rendered on top of this canvas
			if ( _backgound as RectTransform != null )
			{
				_backgound.SetAsLastSibling();
			}
		}

		isInitialized = false;
	}

	/// <summary>
	/// Initializes each screen while it is still active and then deactivates it, the plants screen
	/// included, so the first ShowScreen call is what activates a screen.
	/// </summary>
	public void Initialize()
	{
		_backgroundView.Initialize();

		_storeScreen.Initialize();
		_storeScreen.gameObject.SetActive( false );

		_strainsScreen.Initialize();
		_strainsScreen.gameObject.SetActive( false );

		_hydrosScreen.Initialize();
		_hydrosScreen.gameObject.SetActive( false );

		_trimmersScreen.Initialize();
		_trimmersScreen.gameObject.SetActive( false );

		_carsScreen.Initialize();
		_carsScreen.gameObject.SetActive( false );

		_crateOpeningScreen.Initialize();
		_crateOpeningScreen.gameObject.SetActive( false );

		_questScreen.Initialize();
		_questScreen.gameObject.SetActive( false );

		_settingsScreen.Initialize();
		_settingsScreen.gameObject.SetActive( false );

		_plantsScreen.Initialize();
		_plantsScreen.gameObject.SetActive( false );

		_topHudView.Initialize();

		// Points each state behaviour on the overlay's controller at this object, which is how
		// HandleOnExit receives the "Transition In" and "Transition Out" exits.
		var smokeOverlayStateCallbacks = _smokeOverlay.GetBehaviours<AnimatorStateCallback>();
		foreach( var callback in smokeOverlayStateCallbacks )
		{
			callback.callbackScript = this;
		}

		var dropToEarthOverlayStateCallbacks = _dropToEarthOverlay.GetBehaviours<AnimatorStateCallback>();
		foreach( var callback in dropToEarthOverlayStateCallbacks )
		{
			callback.callbackScript = this;
		}
		SetOverlayVisibility( false );

		// hack for issue with Plants getting rendered on top of this canvas
		if ( _backgound != null )
		{
			if ( _backgound as RectTransform != null )
			{
				_backgound.SetAsFirstSibling();
			}
		}

		inTransition = false;
		isInitialized = true;
	}

	public void ShowScreen( ScreenID screenId, ScreenTransitionType transitionType = ScreenTransitionType.None )
	{
		// Animated paths return here without touching any screen. The swap happens later through
		// ShowScreen(_nextScreenId) with no transition, and a second animated call before then
		// replaces the pending target.
		if ( transitionType == ScreenTransitionType.Smoke )
		{
			_nextScreenId = screenId;

			ShowSmokeOverlay( true );
			inTransition = true;

			if ( onScreenTransitionStarted != null )
			{
				// The started event fires now with the target, and fires again at the swap, so
				// listeners see it twice per animated transition.
				onScreenTransitionStarted( currentScreenID, screenId );
			}

			return;
		}
		else if ( transitionType == ScreenTransitionType.DropToEarth )
		{
			_nextScreenId = screenId;

			// Set the bottom gradient color
			var character = ElriNix.EtSingletonComponent<QuestForBuds.CdGameManager>.instance.userData.growop.GetCharacter();
			if ( character != null )
			{
				_dropToEarthBottomGradient.color = character.growOpTopSkyColor;
			}

			ShowDropToEarthOverlay( true );
			inTransition = true;

			if ( onScreenTransitionStarted != null )
			{
				onScreenTransitionStarted( currentScreenID, screenId );
			}

			return;
		}

		// deactivate old
		var oldScreen = GetScreenFromScreenID( currentScreenID );
		if ( oldScreen != null )	
		{
			oldScreen.OnScreenExit();

			if ( currentScreenID != ScreenID.Plants )
			{
				oldScreen.gameObject.SetActive( false );
			}
			else
			{
				SetScreenStyle( oldScreen, false );
			}
		}

		// Showing the current screen again is not skipped: with Store current, ShowScreen(Store)
		// calls OnScreenExit, deactivates it, sets previousScreenID to Store and then reactivates
		// and enters it.
		previousScreenID = currentScreenID;

		// activate new
		currentScreenID = screenId;

		// set style based on new screen
		QuestForBuds.HudStyle hudStyle = ( screenId == ScreenID.Plants ) ? QuestForBuds.HudStyle.MINI : QuestForBuds.HudStyle.EXTENDED;
		_topHudView.SetHudStyle( hudStyle );

		// set screen state
		var newScreen = GetScreenFromScreenID( screenId );
		// For an ID with no mapped screen, such as None, no screen is activated, but
		// currentScreenID still changes.
		if ( newScreen != null )
		{
			newScreen.gameObject.SetActive( true );
			SetScreenStyle( newScreen, true );
			newScreen.OnScreenEnter();
		}

		if ( onScreenTransitionStarted != null )
		{
			onScreenTransitionStarted( previousScreenID, currentScreenID );
		}
		if ( onScreenTransitionFinished != null )
		{
			onScreenTransitionFinished( previousScreenID, currentScreenID );
		}
	}

	/// <summary>
	/// Turns a screen's rendering and input on or off without deactivating its GameObject.
	/// </summary>
	private void SetScreenStyle( ScreenBase screen, bool isForeground )
	{
		// disable all cameras and canvases for screen
		Canvas[] canvases = screen.transform.GetComponentsInChildren<Canvas>();
		if ( canvases != null )
		{
			foreach( Canvas canvas in canvases )
			{
				canvas.enabled = isForeground;
			}
		}

		// Plants screen has a canvas group
		PlantsScreen plantsScreen = screen as PlantsScreen;
		if ( plantsScreen != null )
		{
			// Only a CanvasGroup on the plants screen's own object is used; one placed on a child
			// is ignored.
			CanvasGroup group = plantsScreen.transform.GetComponent<CanvasGroup>();
			if ( group != null )
			{
				group.interactable = isForeground;
				group.blocksRaycasts = isForeground;
			}
		}
	}

	public void ShowHud()
	{
		_hud.SetActive( true );
	}

	public void HideHud()
	{
		_hud.SetActive( false );
	}

	/// <summary>
	/// The overlay is turned on before spawning. The null container puts the dialog under
	/// _dialogContainer, so the current screen is obscured and the dialog counts toward
	/// isDialogOpen.
	/// </summary>
	public QuestForBuds.StrainDetailedView ShowStrainCardDetailsDialogSync()
	{
		SetOverlayVisibility( true );

		Transform container = null;
		GameObject dialog = SpawnDialog(
			ElriNix.Singleton<DataManager>.instance.strainCardDetailsPrefab, 
			isFullScreen: false, 
			container: container );
		if ( dialog == null )
		{
			return null;
		}

		// Null if the prefab root lacks this view, even though the dialog has already been spawned
		// and will only close through its DialogBase.
		QuestForBuds.StrainDetailedView dialogView = dialog.GetComponent<QuestForBuds.StrainDetailedView>();

		return dialogView;
	}

	/// <summary>
	/// Follows the strain card flow with the hydro details prefab.
	/// </summary>
	public QuestForBuds.HydroDetailedView ShowHydroCardDetailsDialogSync()
	{
		SetOverlayVisibility( true );

		Transform container = null;
		GameObject dialog = SpawnDialog(
			ElriNix.Singleton<DataManager>.instance.hydroCardDetailsPrefab, 
			isFullScreen: false, 
			container: container );
		if ( dialog == null )
		{
			return null;
		}
		QuestForBuds.HydroDetailedView dialogView = dialog.GetComponent<QuestForBuds.HydroDetailedView>();

		return dialogView;
	}

	public QuestForBuds.PuffPuffCardDetailedView ShowPuffPuffCardDetailsDialogSync()
	{
		SetOverlayVisibility( true );

		Transform container = null;
		GameObject dialog = SpawnDialog(
			ElriNix.Singleton<DataManager>.instance.puffpuffCardDetailsPrefab, 
			isFullScreen: false, 
			container: container );
		if ( dialog == null )
		{
			return null;
		}
		QuestForBuds.PuffPuffCardDetailedView dialogView = dialog.GetComponent<QuestForBuds.PuffPuffCardDetailedView>();

		return dialogView;
	}

	public QuestForBuds.WorkerDetailedView ShowWorkerCardDetailsDialogSync()
	{
		SetOverlayVisibility( true );

		Transform container = null;
		GameObject dialog = SpawnDialog(
			ElriNix.Singleton<DataManager>.instance.workerCardDetailsPrefab, 
			isFullScreen: false, 
			container: container );
		if ( dialog == null )
		{
			return null;
		}
		QuestForBuds.WorkerDetailedView dialogView = dialog.GetComponent<QuestForBuds.WorkerDetailedView>();

		return dialogView;
	}

	/// <summary>
	/// Follows the same flow as the card detail dialogs; it is not full screen, so the screen
	/// underneath stays active.
	/// </summary>
	public QuestForBuds.LevelUpCelebrationDialog ShowLevelUpCelebrationDialogSync()
	{
		SetOverlayVisibility( true );

		Transform container = null;
		GameObject dialog = SpawnDialog(
			ElriNix.Singleton<DataManager>.instance.levelUpCelebrationDialogPrefab,
			isFullScreen: false,
			container: container );
		if ( dialog == null )
		{
			return null;
		}
		QuestForBuds.LevelUpCelebrationDialog dialogView = dialog.GetComponent<QuestForBuds.LevelUpCelebrationDialog>();

		return dialogView;
	}

	/// <summary>
	/// Returns null both when the prefab name is not found and when the spawned dialog has no T on
	/// its root.
	/// </summary>
	public T ShowDialogSync<T>( string dialogPrefabName, bool showOverlay = true, bool isFullScreen = false, Transform container = null ) where T : DialogBase
	{
		GameObject dialog = ShowDialogSync( dialogPrefabName, showOverlay, isFullScreen, container );
		return ( dialog != null ? dialog.GetComponent<T>() : null );
	}

	/// <summary>
	/// Returns before changing the overlay when the prefab is missing. Otherwise the overlay takes
	/// showOverlay, so passing false hides an overlay that an already open dialog turned on.
	/// </summary>
	public GameObject ShowDialogSync( string fullPathPrefabName, bool showOverlay, bool isFullScreen, Transform container = null )
	{
		GameObject dialog = DataManager.instance.GetDialogPrefab( fullPathPrefabName );
		if ( dialog == null )
		{
			return null;
		}

		SetOverlayVisibility( showOverlay );
		return SpawnDialog( dialog, isFullScreen, container );
	}

	/// <summary>
	/// A custom container parents the dialog there and skips OnObscured, but isFullScreen still
	/// deactivates the current screen, the plants screen included.
	/// </summary>
	private GameObject SpawnDialog( GameObject dialogAsset, bool isFullScreen, Transform container ) 
	{
		var dialog = Instantiate( dialogAsset, Vector3.zero, Quaternion.identity ) as GameObject;

		bool showForeground = true;
		Transform parent = _dialogContainer;
		if ( container != null )
		{
			parent = container;
			showForeground = false;
		}

		// worldPositionStays is false so the prefab's local layout is kept relative to the new
		// parent instead of being adjusted to preserve its world position.
		dialog.transform.SetParent( parent, worldPositionStays: false );

		// The prefab root must carry a DialogBase; HandleDialogClosed then destroys the dialog
		// when it closes.
		dialog.GetComponent<DialogBase>().onClosed += HandleDialogClosed;

		var sourceScreen = GetScreenFromScreenID( currentScreenID );
		if ( sourceScreen != null )
		{
			if ( showForeground )
			{
				sourceScreen.OnObscured();
			}
			// if dialog covers whole screen, deactivate underlying screen
			if ( isFullScreen )
			{
				sourceScreen.gameObject.SetActive( false );
			}
		}

		if ( onDialogOpened != null )
		{
			onDialogOpened();
		}

		return dialog;
	}

	/// <summary>
	/// Must be run with StartCoroutine. It always uses _dialogContainer, waits one frame before
	/// spawning and another before obscuring the screen, and never deactivates the plants screen.
	/// onDialogReady receives the instance after onDialogOpened has fired.
	/// </summary>
	private IEnumerator SpawnDialog( GameObject dialogAsset, bool isFullScreen, System.Action<GameObject> onDialogReady ) 
	{
		// Yield until next frame for any pending UI layout updates
		yield return null;

		var dialog = Instantiate( dialogAsset, Vector3.zero, Quaternion.identity ) as GameObject;
		dialog.transform.SetParent( _dialogContainer, worldPositionStays: false );
		dialog.GetComponent<DialogBase>().onClosed += HandleDialogClosed;

		// Yield until next frame for any pending UI layout updates due to spawning the new dialog
		yield return null;

		var sourceScreen = GetScreenFromScreenID( currentScreenID );
		if ( sourceScreen != null )
		{
			sourceScreen.OnObscured();
			// if dialog covers whole screen, deactivate underlying screen
			if ( isFullScreen && currentScreenID != ScreenID.Plants )
			{
				sourceScreen.gameObject.SetActive( false );
			}
		}

		if ( onDialogOpened != null )
		{
			onDialogOpened();
		}

		if ( onDialogReady != null )
		{
			onDialogReady( dialog );
		}
	}

	/// <summary>
	/// Runs once per dialog because it unsubscribes itself before destroying the dialog.
	/// </summary>
	private void HandleDialogClosed( DialogBase dialog )
	{
		dialog.onClosed -= HandleDialogClosed;

		// kill it and keep resources in check
		dialog.transform.SetParent( null );
		GameObject.Destroy( dialog.gameObject );

		if ( !isDialogOpen )
		{
			SetOverlayVisibility( false );

			// activate again old tab
			var oldScreen = GetScreenFromScreenID( currentScreenID );
			// Reactivates a screen that a full-screen dialog deactivated; SetActive(true) has no
			// effect on a screen that was still active.
			if ( oldScreen != null )
			{
				oldScreen.gameObject.SetActive( true );
				oldScreen.OnUnobscured();
			}
		}

		// Manually unload any unused assets and garbage collect
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		if ( onDialogClosed != null )
		{
			onDialogClosed();
		}
	}

	private void SetOverlayVisibility( bool show )
	{
		_overlay.SetActive( show );
	}

	/// <summary>
	/// The animator is enabled on both paths because a disabled Animator does not update and so
	/// never acts on the trigger. Turning off only changes the animation: inTransition and
	/// _nextScreenId keep their values.
	/// </summary>
	public void ShowSmokeOverlay( bool show )
	{
		if ( show )
		{
			_smokeOverlay.enabled = true;
			_smokeOverlay.SetTrigger( "TransitionIn" );
		}
		else
		{
			_smokeOverlay.enabled = true;
			_smokeOverlay.SetTrigger( "ForceOff" );

			// Clears triggers still queued so they cannot start the transition again after
			// ForceOff.
			_smokeOverlay.ResetTrigger( "TransitionIn" );
			_smokeOverlay.ResetTrigger( "TransitionOut" );
		}
	}

	/// <summary>
	/// Same trigger handling as the smoke overlay; the only difference is that this overlay's
	/// "Transition Out" exit also shows the HUD.
	/// </summary>
	public void ShowDropToEarthOverlay( bool show )
	{
		if ( show )
		{
			_dropToEarthOverlay.enabled = true;
			_dropToEarthOverlay.SetTrigger( "TransitionIn" );
		}
		else
		{
			_dropToEarthOverlay.enabled = true;
			_dropToEarthOverlay.SetTrigger( "ForceOff" );

			_dropToEarthOverlay.ResetTrigger( "TransitionIn" );
			_dropToEarthOverlay.ResetTrigger( "TransitionOut" );
		}
	}

	/// <summary>
	/// Returns null for None and for any ID not listed.
	/// </summary>
	public ScreenBase GetScreenFromScreenID( ScreenID screenId )
	{
		switch( screenId )
		{
		case ScreenID.Store:		return _storeScreen;
		case ScreenID.Strains:		return _strainsScreen;
		case ScreenID.Plants:		return _plantsScreen;
		case ScreenID.Hydros:		return _hydrosScreen;
		case ScreenID.Cars:			return _carsScreen;
		case ScreenID.OpenCrate:	return _crateOpeningScreen;
		case ScreenID.Quest:		return _questScreen;
		case ScreenID.Settings:		return _settingsScreen;
		case ScreenID.Trimmers:		return _trimmersScreen;
		}

		return null;
	}

	/// <summary>
	/// Checks fields in order and the first match wins; a screen that is not one of them gives
	/// None.
	/// </summary>
	private ScreenID GetScreenIDFromScreen( ScreenBase screen )
	{
		if ( screen == _storeScreen )
		{
			return ScreenID.Store;
		}
		if ( screen == _strainsScreen )
		{
			return ScreenID.Strains;
		}
		if ( screen == _plantsScreen )
		{
			return ScreenID.Plants;
		}
		if ( screen == _hydrosScreen )
		{
			return ScreenID.Hydros;
		}
		if ( screen == _carsScreen )
		{
			return ScreenID.Cars;
		}
		if ( screen == _crateOpeningScreen )
		{
			return ScreenID.OpenCrate;
		}
		if ( screen == _questScreen )
		{
			return ScreenID.Quest;
		}
		if ( screen == _settingsScreen )
		{
			return ScreenID.Settings;
		}
		if ( screen == _trimmersScreen )
		{
			return ScreenID.Trimmers;
		}

		return ScreenID.None;
	}

	/// <summary>
	/// Screen parts are read through the singleton instance rather than this object's fields. Parts
	/// without a case, including those not listed, return null.
	/// </summary>
	public Transform GetParentTransform( QuestForBuds.ScreenPart category )
	{
		Transform toTransform = null;
		switch( category )
		{
		case QuestForBuds.ScreenPart.TOP_HUD_EXTENDED:		toTransform = QuestForBuds.TopHudView.instance.extended.transform;				break;
		case QuestForBuds.ScreenPart.TOP_HUD_MINI:			toTransform = QuestForBuds.TopHudView.instance.mini.transform;					break;
		case QuestForBuds.ScreenPart.BOTTOM_HUD:			toTransform = QuestForBuds.ToolbarView.instance.transform;						break;
		case QuestForBuds.ScreenPart.PLANT_SCREEN:			toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.plantsScreen.transform;		break;
		case QuestForBuds.ScreenPart.QUEST_SCREEN:			toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.questScreen.transform;		break;
		case QuestForBuds.ScreenPart.SHOP_SCREEN:			toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.storeScreen.transform;		break;
		case QuestForBuds.ScreenPart.PUFFPUFF_CARD_SCREEN:	toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.carsScreen.transform;		break;
		case QuestForBuds.ScreenPart.STRAIN_CARD_SCREEN:	toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.strainsScreen.transform;		break;
		case QuestForBuds.ScreenPart.HYRDO_CARD_SCREEN:		toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.hydrosScreen.transform;		break;
		case QuestForBuds.ScreenPart.SETTINGS_SCREEN:		toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.settingsScreen.transform;	break;
		case QuestForBuds.ScreenPart.TRIMMERS_SCREEN:		toTransform = ElriNix.EtSingletonComponent<ScreenManager>.instance.trimmersScreen.transform;	break;
		default:																								break;
		}

		return toTransform;
	}

	// IAnimatorStateCallback Methods
	public void HandleOnEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// No op
	}

	public void HandleOnUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// No op
	}

	/// <summary>
	/// State names contain spaces, unlike the trigger names. When "Transition In" exits,
	/// TransitionOut is set first, and the swap then runs while _nextScreenId still holds the
	/// target so the new screen is in place as the overlay plays out. Only when "Transition Out"
	/// exits does inTransition return to false.
	/// </summary>
	public void HandleOnExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if ( animator == _smokeOverlay && stateInfo.IsName( "Transition In" ) )
		{
			_smokeOverlay.SetTrigger( "TransitionOut" );
			ShowScreen( _nextScreenId );
			_nextScreenId = ScreenID.None;
		}
		else if ( animator == _dropToEarthOverlay && stateInfo.IsName( "Transition In" ) )
		{
			_dropToEarthOverlay.SetTrigger( "TransitionOut" );
			ShowScreen( _nextScreenId );
			_nextScreenId = ScreenID.None;
		}
		else if ( animator == _smokeOverlay && stateInfo.IsName( "Transition Out" ) )
		{
			inTransition = false;
		}
		else if ( animator == _dropToEarthOverlay && stateInfo.IsName( "Transition Out" ) )
		{
			ShowHud();
			inTransition = false;
		}
	}

	/// <summary>
	/// Serialized name and prefab pair; name becomes the key in dialogsLookup.
	/// </summary>
	[System.Serializable]
	private class DialogLookupEntry
	{
		[SerializeField]
		public string name;
		[SerializeField]
		public GameObject prefab;
	}
}
