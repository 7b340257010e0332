/*
 * Wraps Unity IAP for the game: store setup, the product cache, purchase handling, and a timed
 * promotion cycle. `Initialize` registers the configured products with `UnityPurchasing`. The
 * `OnInitialized` callback then wraps each product the store returns, builds the ordered list of
 * promo candidates, stores the controller, and starts the restore and promo refresh steps.
 * `PurchaseProduct` sets `isPurchasingProduct` and starts a purchase, and `ProcessPurchase` or
 * `OnPurchaseFailed` clears it again. The promo alternates between an active period and a
 * cooldown, with the state kept in `userData` and a `TimeService` trigger per period. Granted
 * items are shown by a coroutine, one dialog after another.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using ElriNix;
using SoltaVex.Services.Time;
using SoltaVex.Services.Mentor;

namespace QuestForBuds
{
  public class BillingPlugin : EtSingletonComponent<BillingPlugin>, IStoreListener
  {
    // Store event delegates
    public static RequestProductsEvent OnRequestProducts = null;
    /// <summary>
    /// Called with the product, the transaction id and an error string; on success the string is
    /// null, otherwise it holds the failure reason or the validation message.
    /// </summary>
    public static PurchaseProductEvent OnPurchaseProduct = null;

    // Promotion data
    [SerializeField]
    private int _promoDurationInHours = 24;
    /// <summary>
    /// Length of the cooldown that follows an active promo period, whether the period expired or
    /// its promo was bought.
    /// </summary>
    [SerializeField]
    private int _promoCooldownDurationInHours = 24;
    /// <summary>
    /// Priority order for promos: the first product here that is found and purchasable becomes the
    /// current promo.
    /// </summary>
    [SerializeField]
    private ProductId[] _orderedPromoProducts = null;
    public int promoDurationInHours { get { return _promoDurationInHours; } }

    // Managed callbacks
    public static PurchaseFlowEvent OnPurchaseFlowStart = null;
    /// <summary>
    /// Raised on every path that clears `isPurchasingProduct` after a started purchase, including
    /// unknown-product and invalid-receipt outcomes.
    /// </summary>
    public static PurchaseFlowEvent OnPurchaseFlowEnd = null;

    //////////// Data

    public bool isInitialized
    {
      // Both references are set together only in `OnInitialized`, so this stays false after a
      // failed init.
      get { return _storeController != null && _extensionProvider != null; }
    }

    public bool isInitializing
    {
      get;
      private set;
    }

    public bool isPurchasingProduct
    {
      get;
      private set;
    }

    // Store specific Unity IAP properties
    private IStoreController _storeController = null;
    private IExtensionProvider _extensionProvider = null;

    // client side cache
    private Dictionary<string, Product> _productDictionary = new Dictionary<string, Product>();

    // Promotion data
    private Timer _promoActivityTimer = null;
    /// <summary>
    /// Yields `TimeSpan.MinValue` until `RefreshPromoSettings` has created a timer, for example
    /// before the tutorial is complete.
    /// </summary>
    public TimeSpan promoPeriodRemainingTime { get { return (_promoActivityTimer != null) ? _promoActivityTimer.remainingTime : TimeSpan.MinValue; } }
    /// <summary>
    /// Filled in `OnInitialized`; `ProcessPurchase` removes a bought promo from it, so
    /// `RefreshSelectedPromo` moves on to the next entry in order.
    /// </summary>
    private List<string> _eligiblePromoProductsOrderedList = new List<string>();
    public event Action OnPromoTimerChanged;

    private void OnAwake()
    {
      isInitializing = false;
      isPurchasingProduct = false;
    }


    public void Initialize()
    {
      // Blocks a second init while one is in flight; the flag is cleared only in `OnInitialized`
      // or `OnInitializeFailed`.
      if (isInitializing == true)
      {
        return;
      }
      isInitializing = true;

      isPurchasingProduct = false;

      // `OnInitialized` fills this with `Add`, which throws on an existing key, so it must start
      // empty. Product ids in the configuration must also be unique.
      _productDictionary.Clear();

      ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

      // Add available products, including data for fake stores on all platforms
      if (Singleton<DataManager>.Instance.purchaseConfigurationData != null)
      {
        foreach (ProductData productData in Singleton<DataManager>.Instance.purchaseConfigurationData.products)
        {
          builder.AddProduct(productData.productId, productData.productType);
        }
      }

      // Returns at once; the outcome arrives through the `IStoreListener` callbacks below.
      UnityPurchasing.Initialize(this, builder);
    }

    // Unity IStoreListener interface methods
    // Unity callback with Billing Plugin's interfaces to the Store components (initialized)
    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
      Debug.Log("Billing: Initialized successfully.");

      if (Singleton<DataManager>.Instance.purchaseConfigurationData != null)
      {
        // extract client-side streamlined product solution dictionary using IAP Products
        foreach (ProductData productData in Singleton<DataManager>.Instance.purchaseConfigurationData.products)
        {
          // Products the store did not return come back null and are left out of the cache, so
          // `GetProductById` returns null for them.
          UnityEngine.Purchasing.Product codelessProduct = controller.products.WithStoreSpecificID(productData.productId);
          if (codelessProduct != null)
          {
            Product streamlinedProduct = new Product(productData, codelessProduct);
            Debug.Log("Billing: " + streamlinedProduct.productId + "'s price is " + streamlinedProduct.price);
            _productDictionary.Add(streamlinedProduct.productId, streamlinedProduct);
          }
        }
      }

      // determine eligible promo products 
      _eligiblePromoProductsOrderedList.Clear();
      if (_orderedPromoProducts != null)
      {
        // Keeps the configured order. A non-consumable the player already owns fails
        // `isAvailableToPurchase` and is never a promo.
        for (int i = 0; i < _orderedPromoProducts.Length; ++i)
        {
          ProductId productIdInfo = _orderedPromoProducts[i];
          if (productIdInfo != null)
          { 
            Product product;
            if (_productDictionary.TryGetValue(productIdInfo.currentPlatformProductId, out product))
            {
              if (product.isAvailableToPurchase == true)
              {
                Debug.Log("Product eligible for promotion: " + product.productId);
                _eligiblePromoProductsOrderedList.Add(product.productId);
              }
            }
          }
        }
      }

      // Must run before `RestorePurchases`, because that method returns early unless
      // `isInitialized` sees both stored references.
      isInitializing = false;

      _storeController = controller;
      _extensionProvider = extensions;

      RestorePurchases();
      // Runs after the eligible list is built, because starting a period reads that list in
      // `RefreshSelectedPromo`.
      RefreshPromoSettings();

      // A null argument tells listeners that init succeeded; the failure callback passes the
      // reason text instead.
      if (BillingPlugin.OnRequestProducts != null) { BillingPlugin.OnRequestProducts(null); }
    }

    // Unity IStoreListener interface methods
    // Unity callback to notify Billing Plugin that initialization failed
    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
      Debug.Log("Billing: Initialization failed! " + error);
      isInitializing = false;

      if (BillingPlugin.OnRequestProducts != null) { BillingPlugin.OnRequestProducts(error.ToString()); }
    }

    /// <summary>
    /// Restored Apple transactions come back through `ProcessPurchase`, where `isPurchasingProduct`
    /// is false, so they are logged but not credited again. Other platforms skip straight to the
    /// finish step.
    /// </summary>
    public void RestorePurchases()
    {
      if (isInitialized == false)
      {
        return;
      }

      // Only apple-based IAP apps require a Restore Purchase Operation
      if ((Application.platform == RuntimePlatform.IPhonePlayer) || (Application.platform == RuntimePlatform.OSXPlayer))
      {
        Debug.Log("Billing: RestorePurchases started ...");

        // Get Apple store specific subsystem, and fetch restored transactions
        IAppleExtensions apple_extensions = _extensionProvider.GetExtension<IAppleExtensions>();

        apple_extensions.RestoreTransactions((result) =>
        {
          Debug.Log("Billing: RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
          // The finish step runs only when the restore call reports success.
          if (result == true)
          {
            OnFinishRestoringPurchases();
          }
        });
      }
      else
      {
        OnFinishRestoringPurchases();
      }
    }

    private void OnFinishRestoringPurchases()
    {
    }

    /// <summary>
    /// Only notifies listeners. The period state in `userData` moves on when `RefreshPromoSettings`
    /// is called next.
    /// </summary>
    private void OnPromoActivityTimerExpired()
    {
      if (OnPromoTimerChanged != null)
      {
        OnPromoTimerChanged();
      }
    }

    /// <summary>
    /// Runs the promo cycle from persisted state. An unset end time starts the first active period.
    /// A passed end time flips active to cooldown or cooldown to a new active period. A running
    /// period with no timer (after a restart) only recreates the trigger. Each new period is
    /// measured from `now`, not from the old end. Example with 24h settings: the first call at
    /// 10:00 ends the period at 10:00 next day; a call at 11:00 that day starts a cooldown ending
    /// 11:00 the day after.
    /// </summary>
    public void RefreshPromoSettings()
    {
      // Nothing runs before the tutorial is done, so no period starts and no timer exists until
      // then.
      if (CdGameManager.Instance.isTutorialComplete == false)
      {
        return;
      }
      
      DateTime now = TimeService.instance.now;
      DateTime endOfPeriod = CdGameManager.Instance.userData.promoPeriodEndTime;
      // `DateTime.MinValue` marks user data that has never had a promo period.
      if (endOfPeriod == DateTime.MinValue)
      {
        CdGameManager.Instance.userData.isPromoActivePeriod = true;
        CdGameManager.Instance.userData.promoPeriodEndTime = now.AddHours(_promoDurationInHours);
        // A single timer is kept and amended afterwards, so only one trigger per plugin fires
        // `OnPromoActivityTimerExpired`.
        if (_promoActivityTimer == null)
        {
          _promoActivityTimer = TimeService.instance.CreateTrigger(now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
        }
        else
        {
          TimeService.instance.AmendTrigger(_promoActivityTimer, now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
        }
        Debug.Log("BillingPlugin.RefreshPromoSettings: promo state [" + ((CdGameManager.Instance.userData.isPromoActivePeriod == true) ? "active" : "cooldown") + "], end of period scheduled at " + CdGameManager.Instance.userData.promoPeriodEndTime.ToString());

        RefreshSelectedPromo();
        ReportPromoOfferStarted();
      }
      else if (now >= endOfPeriod)
      {
        if (CdGameManager.Instance.userData.isPromoActivePeriod == true)
        {
          StartPromoCooldownPeriod(now);
        }
        else
        {
          // A cooldown has ended: start a new active period, pick the promo again and report it,
          // as in the first-time branch.
          CdGameManager.Instance.userData.isPromoActivePeriod = true;
          CdGameManager.Instance.userData.promoPeriodEndTime = now.AddHours(_promoDurationInHours);
          if (_promoActivityTimer == null)
          {
            _promoActivityTimer = TimeService.instance.CreateTrigger(now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
          }
          else
          {
            TimeService.instance.AmendTrigger(_promoActivityTimer, now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
          }
          RefreshSelectedPromo();
          ReportPromoOfferStarted();
        }
        Debug.Log("BillingPlugin.RefreshPromoSettings: promo state [" + ((CdGameManager.Instance.userData.isPromoActivePeriod == true) ? "active" : "cooldown") + "], end of period scheduled at " + CdGameManager.Instance.userData.promoPeriodEndTime.ToString());
      }
      else if (_promoActivityTimer == null)
      {
        // Reached with an unexpired period and no timer; any timer already in place is left as it
        // is.
        _promoActivityTimer = TimeService.instance.CreateTrigger(now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
        Debug.Log("BillingPlugin.RefreshPromoSettings: promo state [" + ((CdGameManager.Instance.userData.isPromoActivePeriod == true) ? "active" : "cooldown") + "], end of period scheduled at " + CdGameManager.Instance.userData.promoPeriodEndTime.ToString());
      }
    }

    /// <summary>
    /// Also called from `ProcessPurchase` when the current promo is bought, which cuts the active
    /// period short.
    /// </summary>
    private void StartPromoCooldownPeriod(DateTime now)
    {
      CdGameManager.Instance.userData.isPromoActivePeriod = false;
      CdGameManager.Instance.userData.promoPeriodEndTime = now.AddHours(_promoCooldownDurationInHours);
      if (_promoActivityTimer == null)
      {
        _promoActivityTimer = TimeService.instance.CreateTrigger(now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
      }
      else
      {
        TimeService.instance.AmendTrigger(_promoActivityTimer, now, CdGameManager.Instance.userData.promoPeriodEndTime, OnPromoActivityTimerExpired, false);
      }
    }

    /// <summary>
    /// The head of the eligible list becomes the current promo. An empty list stores
    /// `string.Empty`, which means there is no promo.
    /// </summary>
    private void RefreshSelectedPromo()
    {
      if (_eligiblePromoProductsOrderedList != null)
      {
        if (_eligiblePromoProductsOrderedList.Count > 0)
        {
          string currentPromoProductId = _eligiblePromoProductsOrderedList[0];
          CdGameManager.Instance.userData.currentPromoId = currentPromoProductId;
        }
        else
        {
          CdGameManager.Instance.userData.currentPromoId = string.Empty;
        }
      }
      else
      {
        CdGameManager.Instance.userData.currentPromoId = string.Empty;
      }
    }


    /// <summary>
    /// Sent only when an active period begins, never for a cooldown or a resumed period. The id may
    /// be empty.
    /// </summary>
    private void ReportPromoOfferStarted()
    {
      SoltaVex.Services.Mentor.ActionEvent evt = new SoltaVex.Services.Mentor.ActionEvent("PromoStarted", CdGameManager.Instance.userData.currentPromoId);
      SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(evt);
    }





    /// <summary>
    /// Returns null when the id is not cached, since `TryGetValue` leaves the out value at its
    /// default; a null id makes `TryGetValue` throw `ArgumentNullException`.
    /// </summary>
    public Product GetProductById(string productId)
    {
      Product product;
      _productDictionary.TryGetValue(productId, out product);
      return product;
    }

    /// <summary>
    /// Returns true only when a store purchase was actually started; the result arrives later in
    /// `ProcessPurchase` or `OnPurchaseFailed`. Each rejection returns false without touching
    /// `isPurchasingProduct`.
    /// </summary>
    public bool PurchaseProduct(ProductId productId)
    {
      if (productId == null)
      {
        return false;
      }

      Product product = BillingPlugin.Instance.GetProductById(productId.currentPlatformProductId);
      if (product == null)
      {
        Debug.LogError("BillingPlugin.PurchaseProduct: product is null.");
        return false;
      }

      // Starts store initialization instead of buying; the caller has to retry once the store is
      // ready.
      if (isInitialized == false)
      {
        Initialize();
        return false;
      }

      if (isPurchasingProduct == true)
      {
        Debug.Log("BillingPlugin.PurchaseProduct: Can not start a new purchase when one is already processing.");
        return false;
      }

      if (product.productType== ProductType.Subscription)
      {
        Debug.Log("BillingPlugin.PurchaseProduct: No support for subscription products.");
        return false;
      }

      // For a non-consumable this means a receipt is already held, or the store marks the product
      // unavailable.
      if (product.isAvailableToPurchase== false)
      {
        Debug.Log("BillingPlugin.PurchaseProduct: Product already purchased.");
        return false;
      }

      // Set before the store call and cleared by either purchase callback. `ProcessPurchase` also
      // reads it to tell this purchase apart from restored transactions.
      isPurchasingProduct = true;

      if (OnPurchaseFlowStart != null)
      {
        OnPurchaseFlowStart();
      }

      _storeController.InitiatePurchase(productId.currentPlatformProductId);

      return true;
    }

    // Unity IStoreListener interface methods
    // Unity callback to notify Billing Plugin that the purchase failed
    void IStoreListener.OnPurchaseFailed(UnityEngine.Purchasing.Product productInfo, PurchaseFailureReason failureReason)
    {
      // May be null for an unknown id; `ProcessFailedTransaction` then does nothing, but listeners
      // still get the call with a null product.
      Product product = GetProductById(productInfo.definition.storeSpecificId);
      // A user cancellation is not reported as an error, but listeners still receive its reason
      // text.
      if (failureReason != PurchaseFailureReason.UserCancelled)
      {
        ProcessFailedTransaction(product, failureReason);
      }

      // restore IAP button functionality
      if (OnPurchaseProduct != null)
      {
        OnPurchaseProduct(product, productInfo.transactionID, failureReason.ToString());
      }
      // Cleared before `OnPurchaseFlowEnd` so its listeners can already start a new purchase.
      isPurchasingProduct = false;

      if (OnPurchaseFlowEnd != null)
      {
        OnPurchaseFlowEnd();
      }
    }

    // Unity IStoreListener interface methods
    // Unity calback to the Billing Plugin to process the purchase (item can be locked yet till receipt is validated)
    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
    {
      Product product = GetProductById(args.purchasedProduct.definition.storeSpecificId);
      if (product == null)
      {
        string errorMessage = "Billing: unable to find product [" + args.purchasedProduct.definition.storeSpecificId;
        errorMessage += "] referenced in transaction id [" + args.purchasedProduct.transactionID + "]";
        Debug.LogError(errorMessage);

        // restore IAP button functionality
        isPurchasingProduct = false;
        if (OnPurchaseFlowEnd != null)
        {
          OnPurchaseFlowEnd();
        }

        // Returning `Complete` tells Unity IAP the transaction is finished even though nothing was
        // credited.
        return PurchaseProcessingResult.Complete;
      }

      // validate receipt for the potential purchased item
      bool isLocalPurchaseValidated = LocalReceiptValidation(args);

      if (isLocalPurchaseValidated == true)
      {
        // Transactions that arrive with no purchase in flight, such as restored ones, are
        // confirmed but not credited.
        if (isPurchasingProduct == true)
        {
          Debug.Log("Billing: purchased [" + product.name + "]");

          // build params dictionary for a StoreTransactionEvent
          PurchaseEvent storeTransactionEvent = new PurchaseEvent(
              product.currencyCode,
              product.price,
              product.productInfo.transactionID,
              (product.isConsumable) ? "Consumable" : "Non Consumable",
              string.Empty, // subsource - we currently don't have those
              product.name,
              1, // item amount - we always get 1 item of each type
              1, // total item types - we have 1 buy of the current product
              product.name);
          Mentor.Instance.SendEvent(storeTransactionEvent);

          // Buying the current promo removes it from the eligible list, starts the cooldown at
          // once and credits it with a source of `promo_` plus the product id.
          if (product.productId == CdGameManager.instance.userData.currentPromoId)
          {
            if (_eligiblePromoProductsOrderedList.Contains(product.productId))
            {
              _eligiblePromoProductsOrderedList.Remove(product.productId);
            }
            StartPromoCooldownPeriod(TimeService.instance.now);
            string promoSource = "promo_" + product.productId;
            CreditPurchasedProductToPlayer(product, product.productInfo.transactionID, promoSource);
          }
          else
          {
            // Assign rewards to player and let them know
            string source = "store_" + product.name;
            CreditPurchasedProductToPlayer(product, product.productInfo.transactionID, source);
          }

          // restore IAP button functionality
          if (OnPurchaseProduct != null)
          {
            OnPurchaseProduct(product, product.productInfo.transactionID, null);
          }
        }
        else
        {
          Debug.Log("Billing: ignore this transaction as its identified as restored purchase.");
        }

      }
      else
      {
        // filter one - invalid structure

        string errorMessage = "transaction_id[" + product.productInfo.transactionID + "] does not match expected format. transaction ignored";
        // A failed receipt check credits nothing but still returns `Complete` below, so the store
        // will not deliver it again.
        Mentor.Instance.SendEvent(new ErrorEvent("BillingPlugin.OnDidFinishProductPurchase: filtered by client.", "InAppPurchase", errorMessage, null, product.productInfo.transactionID, product.name));

        // restore IAP button functionality
        if (OnPurchaseProduct != null)
        {
          OnPurchaseProduct(product, product.productInfo.transactionID, errorMessage);
        }
      }

      // Reached after both the valid and invalid receipt branches, so the purchase flag never
      // stays set.
      isPurchasingProduct = false;
      if (OnPurchaseFlowEnd != null)
      {
        OnPurchaseFlowEnd();
      }

      return PurchaseProcessingResult.Complete;
    }

    // the purchaseReceipt passed in contains both product id, and also the list of transactions made by the store
    private bool LocalReceiptValidation(PurchaseEventArgs args)
    {
      // Starts out true; only a Google Play transaction id check or a security exception can turn
      // it false. Apple receipts are only logged. With several Google receipts, each one
      // overwrites the result, so the last one decides.
      bool localReceiptValidation = true;
      // Checks the receipt against the Google Play and Apple key data and this app's bundle
      // identifier.
      var validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(
        GooglePlayTangle.Data(),
        AppleTangle.Data(),
        Application.bundleIdentifier);
      try
      {
        IPurchaseReceipt[] unityIapValidationResult = validator.Validate(args.purchasedProduct.receipt);

        // For informational purposes, we list the receipt(s)
        Debug.Log("Receipt is valid. Contents:");
        foreach (IPurchaseReceipt purchaseReceipt in unityIapValidationResult)
        {
          Debug.Log(purchaseReceipt.productID);
          Debug.Log(purchaseReceipt.purchaseDate);
          Debug.Log(purchaseReceipt.transactionID);

          // This is product that was purchased
          GooglePlayReceipt googlePlayPurchaseReceipt = purchaseReceipt as GooglePlayReceipt;
          if (googlePlayPurchaseReceipt != null)
          {
            Debug.Log(googlePlayPurchaseReceipt.transactionID);
            Debug.Log(googlePlayPurchaseReceipt.purchaseState);
            Debug.Log(googlePlayPurchaseReceipt.purchaseToken);

            // Are we using the testing android account?
            if (Singleton<DataManager>.Instance.testPurchasesWhiteList.isAuthorizedForTestPurchases() == false)
            {
              localReceiptValidation = isTransactionIdFormatCorrect(googlePlayPurchaseReceipt.transactionID);
            }
          }

          // This is either the subscription, or the original product purchased for a given subscription (the first product purchased if bought in a family with different prices)
          AppleInAppPurchaseReceipt appleInAppPurchaseReceipt = purchaseReceipt as AppleInAppPurchaseReceipt;
          if (appleInAppPurchaseReceipt != null)
          {
            Debug.Log(appleInAppPurchaseReceipt.originalTransactionIdentifier);
            Debug.Log(appleInAppPurchaseReceipt.subscriptionExpirationDate);
            Debug.Log(appleInAppPurchaseReceipt.cancellationDate);
            Debug.Log(appleInAppPurchaseReceipt.quantity);
          }
        }
      }
      catch (IAPSecurityException securityException)
      {
        Debug.LogError("ReceiptValidation: receipt is invalid, not unlocking content. Exception[" + securityException.ToString() + "]");
        localReceiptValidation = false;
      }

      return localReceiptValidation;
    }

    /// <summary>
    /// Accepts only `GPA.` followed by exactly four dash-separated parts that `int.TryParse`
    /// accepts. `GPA.1234-5678-9012-34567` passes. `GPA.1234-5678` fails on the part count, and
    /// `GPA.12--34-56` fails on the empty part.
    /// </summary>
    private bool isTransactionIdFormatCorrect(string transactionId)
    {
      // check for null
      if (string.IsNullOrEmpty(transactionId) == true)
      {
        return false;
      }

      // make sure prefix exists - as some test purchases don't have that
      if (transactionId.StartsWith("GPA.") == false)
      {
        return false;
      }

      // extract the numbers part
      string transactionNumberString = transactionId.Substring(4);
      if (string.IsNullOrEmpty(transactionNumberString) == true)
      {
        return false;
      }

      // check that there's 4 transaction numbers
      string[] transactionNumbers = transactionNumberString.Split('-');
      if (transactionNumbers == null || transactionNumbers.Length != 4)
      {
        return false;
      }

      // test that all 4 values are integers
      foreach (string number in transactionNumbers)
      {
        int testNumber;
        if (int.TryParse(number, out testNumber) == false)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Reports a non-cancelled failure to Mentor; an unknown (null) product is silently skipped.
    /// </summary>
    private void ProcessFailedTransaction(Product product, PurchaseFailureReason failureReason)
    {
      if (product == null)
      {
        return;
      }

      string errorReason = "[" + product.name + "] transaction [" + product.productInfo.transactionID + "] reason [" + failureReason.ToString() + "]";
      Mentor.Instance.SendEvent(new ErrorEvent("BillingPlugin.OnFinishProductPurchase: " + errorReason, "InAppPurchase", failureReason.ToString(), null, product.productInfo.transactionID, product.name));
    }

    // Grants the items specified in the list of items (reads thru the list of items)
    protected void CreditPurchasedProductToPlayer(Product product, string transactionID, string source)
    {
      if (product == null)
      {
        return;
      }

      int[] numRewards = new int[product.inGameItems.Length];
      int[] currencyOffsetGroupIds = new int[product.inGameItems.Length];
      List<KeyValuePair<BaseItem, int>> crateContents = new List<KeyValuePair<BaseItem, int>>();
      for (int oi = 0; oi < product.inGameItems.Length; ++oi)
      {
        // Give out the reward quantity in and out of the game's reward manager
        if((product.inGameItems[oi] as CrateItem) != null)
        {
          CrateItem crateItem = product.inGameItems[oi] as CrateItem;
          CrateManager.Instance.GiveRewardsToPlayer(crateItem.crate, source, true, ref crateContents);
          numRewards[oi] = 1;
        }
        else
        {
          numRewards[oi] = product.inGameItems[oi].GiveToPlayer(source, transactionID, product.productId);
        }

        // Add any currency offset
        if ((product.inGameItems[oi] as CdCurrencyItem) != null)
        {
          CdCurrencyItem currencyItem = product.inGameItems[oi] as CdCurrencyItem;
          // Records an offset of minus the granted amount, for example -100 for 100 coins.
          // `ShowRewards` clears it by the returned group id when the dialog is dismissed.
          currencyOffsetGroupIds[oi] = CdGameManager.Instance.userData.wallet.AddCurrencyOffset(currencyItem.CurrencyType, -numRewards[oi], -1);
        }
        else
        {
          currencyOffsetGroupIds[oi] = -1;
        }
      }

      // Show the rewards to the player in pop-up dialogouges
      StartCoroutine(ShowRewards(product.inGameItems, numRewards, currencyOffsetGroupIds, crateContents, source));
    }

    /// <summary>
    /// Shows one dialog per crate, card or currency item and waits for each to be dismissed before
    /// the next; items of any other type get no dialog. The text reads like "You got 3x Gem!". Each
    /// dialog's callback reads `i` before the loop moves on, because the wait only ends inside that
    /// callback.
    /// </summary>
    protected IEnumerator ShowRewards(BaseItem[] inGameItems, int[] quantities, int[] currencyOffsetGroupIds, List<KeyValuePair<BaseItem, int>> crateContents, string source)
    {
      string title = "Reward";
      string content = "You got {0}x {1}!";
      bool keepDialogOpen = false;
      for (int i = 0; i < inGameItems.Length; ++i)
      {
        if ((inGameItems[i] as CrateItem) != null)
        {
          ImageDialog confirmationDialogWithSprite = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true, false, null);
          confirmationDialogWithSprite.Initialize(
            title,
            string.Format(content, quantities[i], inGameItems[i].Name),
            inGameItems[i].Sprite,
            null,
            () =>
            {
              keepDialogOpen = false;
              // Opens the crate with the contents already granted in
              // `CreditPurchasedProductToPlayer`.
              CrateManager.Instance.StartOpenCrate((inGameItems[i] as CrateItem).crate, source, false, true, true, crateContents);
            },
            true,
            false,
            true,
            null,
            null,
            "ButtonTapped",
            "CloseButton");

          // Set after `Initialize`; the loop then yields one frame at a time until the dismiss
          // callback sets it to false.
          keepDialogOpen = true;

          while (keepDialogOpen == true)
          {
            yield return null;
          }
        }
        else if ((inGameItems[i] as CardItem) != null)
        {
          ImageDialog confirmationDialogWithSprite = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true, false, null);
          confirmationDialogWithSprite.Initialize(
            title,
            string.Format(content, quantities[i], inGameItems[i].Name),
            inGameItems[i].Sprite,
            null,
            () =>
            {
              keepDialogOpen = false;
            },
            true,
            false,
            true,
            null,
            null,
            "ButtonTapped",
            "CloseButton");

          keepDialogOpen = true;

          while (keepDialogOpen == true)
          {
            yield return null;
          }
        }
        else if ((inGameItems[i] as CdCurrencyItem) != null)
        {
          ImageDialog confirmationDialog = ScreenManager.Instance.ShowDialogSync<ImageDialog>("Prefabs/PopUps/Confirmation Popup with Image", true, false, null);
          confirmationDialog.Initialize(
            title,
            string.Format(content, quantities[i], inGameItems[i].Name),
            inGameItems[i].Sprite,
            null,
            () =>
            {
              // Remove the offset as playing the currency sound effect, as some other effect may take some time
              CdCurrencyItem currencyItem = inGameItems[i] as CdCurrencyItem;
              // -1 means no offset was recorded for this item, so there is nothing to clear.
              if (currencyOffsetGroupIds[i] != -1)
              {
                CdGameManager.Instance.userData.wallet.ClearCurrencyOffset(currencyItem.CurrencyType, currencyOffsetGroupIds[i]);
              }

              // Special case for Player Xp
              if (currencyItem.CurrencyType == CurrencyType.PlayerXp)
              {
                Vector2 origin = confirmationDialog.transform.position;
                Vector2 originSize = new Vector2(inGameItems[i].Sprite.rect.width, inGameItems[i].Sprite.rect.height);
                CardManager.instance.StartPlayerXPLootEffect(quantities[i], origin, originSize, null);
              }

              keepDialogOpen = false;
            },
            true,
            false,
            true,
            null,
            null,
            "ButtonTapped",
            "CloseButton");

          keepDialogOpen = true;

          while (keepDialogOpen == true)
          {
            yield return null;
          }
        }
      }
    }

    /// <summary>
    /// Joins the game's product configuration (id, name, type, items) with the store's product
    /// (availability, receipt, localized metadata).
    /// </summary>
    public class Product
    {
      public Product(ProductData productData, UnityEngine.Purchasing.Product productInfo)
      {
        this.productData = productData;
        this.productInfo = productInfo;
      }

      public ProductData productData { get; private set; }
      public UnityEngine.Purchasing.Product productInfo { get; private set; }

      // Synthetic properties
      public ProductType productType { get { return productData.productType; } }
      public string productId { get { return productData.productId; } }
      public string name { get { return productData.name; } }
      public BaseItem[] inGameItems { get { return productData.inGameItems; } }

      /// <summary>
      /// Unity IAP reports the localized price as a decimal; it is narrowed to float here.
      /// </summary>
      public float price { get { return (float)productInfo.metadata.localizedPrice; } }
      public string localizedPrice { get { return productInfo.metadata.localizedPriceString; } }
      public string currencyCode { get { return productInfo.metadata.isoCurrencyCode; } }
      [Obsolete("Not supplied by Unity IAP plugin.")]
      public string currencySymbol { get { return string.Empty; }}
      public string title { get { return productInfo.metadata.localizedTitle; } }
      public string description { get { return productInfo.metadata.localizedDescription; } }

      public bool isConsumable { get { return productData.productType == ProductType.Consumable; } }
      /// <summary>
      /// True when the store offers the product and it is either consumable or a non-consumable
      /// with no receipt. Subscriptions always yield false.
      /// </summary>
      public bool isAvailableToPurchase
      {
        get
        { 
          return (productInfo.availableToPurchase == true && 
                  ((productInfo.hasReceipt == false && productType == ProductType.NonConsumable) || (productType == ProductType.Consumable)));
        }
      }
    }
  }
}
