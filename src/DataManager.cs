using System;
using System.Collections;
using ElriNix;
using QuestForBuds;
using SoltaVex.Core;
using SoltaVex.Services.ABTests;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;

/// <summary>
/// Holds the game's settings assets and shared prefabs, loaded from Resources at the paths in
/// Constants, and starts the content services (A/B tests, then the asset bundles). The settings
/// come first and onSettingsLoaded fires at once, so the backend chain can start while the rest
/// loads; isInitialized is set and onInitialized fires last.
/// </summary>
public class DataManager : Singleton<DataManager>
{
    #region Constants
    private const string PATH_CARD_LAYOUTS = "Data/Settings/CardLayouts";
    #endregion

    #region Events
    public event Action onSettingsLoaded;
    public event Action onInitialized;
    #endregion

    #region Properties
    public bool isInitialized { get; private set; }

    public CurrencyFormatSettings currencyFormatSettings { get; private set; }
    public LootConfigurationSettings lootConfigurationData { get; private set; }
    public TestPurchasesWhiteList testPurchasesWhiteList { get; private set; }
    public CritterSettings critterSettings { get; private set; }
    public VideoAdSettings videoAdSettings { get; private set; }
    public PurchaseConfigurationData purchaseConfigurationData { get; private set; }
    public ColorDictionary colorDictionary { get; private set; }
    public CardLayoutData cardLayouts { get; private set; }

    public GameObject plantTemplatePrefab { get; private set; }
    public GameObject seedStagePrefab { get; private set; }
    public GameObject strainCardPrefab { get; private set; }
    public GameObject strainCardDetailsPrefab { get; private set; }
    public GameObject hydroCardPrefab { get; private set; }
    public GameObject hydroCardDetailsPrefab { get; private set; }
    public GameObject puffpuffCardPrefab { get; private set; }
    public GameObject puffpuffCardDetailsPrefab { get; private set; }
    public GameObject workerCardDetailsPrefab { get; private set; }
    public GameObject workerButtonPrefab { get; private set; }
    public GameObject workerSlotItemPrefab { get; private set; }
    public GameObject activeWorkerIconPrefab { get; private set; }
    public GameObject affectedPlantItemPrefab { get; private set; }
    public GameObject levelUpCelebrationDialogPrefab { get; private set; }
    #endregion

    #region Loading
    /// <summary>
    /// Started as a coroutine by CdGameManager once it listens to both events.
    /// </summary>
    public IEnumerator LoadDataAndServicesAsync()
    {
        LoadSettings();
        LoadPrefabs();
        yield return StartServices();
        SetInitialized();
    }

    /// <summary>
    /// The same load at once, for the editor builders; the services start without being waited for.
    /// </summary>
    public void LoadDataAndServices()
    {
        LoadSettings();
        LoadPrefabs();
        TaskManager.CreateTask(StartServices()).Start();
        SetInitialized();
    }

    private void LoadSettings()
    {
        currencyFormatSettings = Resources.Load<CurrencyFormatSettings>(Constants.PATH_CURRENCY_FORMAT_SETTINGS);
        lootConfigurationData = Resources.Load<LootConfigurationSettings>(Constants.PATH_LOOT_SETTINGS);
        testPurchasesWhiteList = Resources.Load<TestPurchasesWhiteList>(Constants.PATH_TEST_PURCHASES_WHITE_LIST);
        critterSettings = Resources.Load<CritterSettings>(Constants.PATH_CRITTER_SETTINGS);
        videoAdSettings = Resources.Load<VideoAdSettings>(Constants.PATH_VIDEO_AD_SETTINGS);
        purchaseConfigurationData = Resources.Load<PurchaseConfigurationData>(Constants.PATH_PURCHASE_SETTINGS);
        colorDictionary = Resources.Load<ColorDictionary>(Constants.PATH_COLOR_DICTIONARY);
        cardLayouts = Resources.Load<CardLayoutData>(PATH_CARD_LAYOUTS);
        // BackendManager reads its own settings at Constants.PATH_BACKEND_SETTINGS.
        if (onSettingsLoaded != null)
        {
            onSettingsLoaded();
        }
    }

    private void LoadPrefabs()
    {
        plantTemplatePrefab = Resources.Load<GameObject>(Constants.TEMPLATE_PLANT_PATH);
        seedStagePrefab = Resources.Load<GameObject>(Constants.SEED_PATH);
        strainCardPrefab = Resources.Load<GameObject>(Constants.STRAIN_CARD_PATH);
        strainCardDetailsPrefab = Resources.Load<GameObject>(Constants.STRAIN_CARD_DETAILS_PATH);
        hydroCardPrefab = Resources.Load<GameObject>(Constants.HYDRO_CARD_PATH);
        hydroCardDetailsPrefab = Resources.Load<GameObject>(Constants.HYDRO_CARD_DETAILS_PATH);
        puffpuffCardPrefab = Resources.Load<GameObject>(Constants.PUFFPUFF_CARD_PATH);
        puffpuffCardDetailsPrefab = Resources.Load<GameObject>(Constants.PUFFPUFF_CARD_DETAILS_PATH);
        workerCardDetailsPrefab = Resources.Load<GameObject>(Constants.WORKER_CARD_DETAILS_PATH);
        workerButtonPrefab = Resources.Load<GameObject>(Constants.WORKER_BUTTON_MINI_PATH);
        workerSlotItemPrefab = Resources.Load<GameObject>(Constants.WORKER_SLOT_ITEM_PATH);
        activeWorkerIconPrefab = Resources.Load<GameObject>(Constants.ACTIVE_WORKER_ICON_PATH);
        affectedPlantItemPrefab = Resources.Load<GameObject>(Constants.AFFECTED_PLANT_ITEM_PATH);
        levelUpCelebrationDialogPrefab = Resources.Load<GameObject>(Constants.LEVELUP_CELEBRATION_DIALOG_PATH);
    }

    /// <summary>
    /// The connection is tested first, since the content services only go online when it is up. The A/B
    /// tests kept on the device load next, since asset lookups consult them, then the asset sources named
    /// by the build config, whose bundles are downloaded and loaded. A failing service is logged and does not hold up the game.
    /// </summary>
    private IEnumerator StartServices()
    {
        bool tested = false;
        ConnectionTester.ForceConnectionTest(connected => tested = true);
        while (!tested)
        {
            yield return null;
        }
        yield return ABTestManager.instance.InitializeLocal(null);
        bool assetsReady = false;
        yield return AssetManager.Instance.Initialize(() => assetsReady = true, (error) => Debug.LogError("DataManager: assets failed to initialize: " + error.Message));
        if (assetsReady)
        {
            // Bundles already in the cache count as downloaded, so an offline start loads them from there.
            yield return AssetManager.Instance.DownloadAllAssets(null, (error) => Debug.LogError("DataManager: asset download failed: " + error.Message));
            yield return AssetManager.Instance.LoadAllAssetBundles(null, (error) => Debug.LogError("DataManager: assets failed to load: " + error.Message));
        }
    }

    private void SetInitialized()
    {
        isInitialized = true;
        if (onInitialized != null)
        {
            onInitialized();
        }
    }
    #endregion

    #region Lookups
    public GameObject GetDialogPrefab(string resourcePath)
    {
        return Resources.Load<GameObject>(resourcePath);
    }

    public GameObject GetSproutPrefab(StrainType strain, int stage)
    {
        return Resources.Load<GameObject>(Constants.ANIMATED_PLANTS_UI_PATH + strain + "/Sprout Stage " + stage);
    }

    public GameObject GetPlantFullSizePrefab(StrainType strain, Rarety rarety, int stage)
    {
        return Resources.Load<GameObject>(Constants.ANIMATED_PLANTS_UI_PATH + strain + "/" + rarety + "/Stage " + stage);
    }

    /// <summary>
    /// The key is the name of the anchor object the part goes on.
    /// </summary>
    public GameObject GetPlantPartPrefab(string anchorName)
    {
        return Resources.Load<GameObject>(Constants.PLANT_PARTS_PATH + anchorName);
    }
    #endregion
}
