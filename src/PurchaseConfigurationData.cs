using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using SoltaVex.Core;

/// <summary>
/// Contains information about a single in-app product (no consumable, non-consumable or subscription)
/// </summary>
[Serializable]
public class ProductData
{
    /// <summary>
    /// Type of product: Consumable, non-consumable or subscription
    /// </summary>
    [SerializeField]
    private ProductType _productType = default(ProductType);
    /// <summary>
    /// Always resolves to the Android store ID, on every platform.
    /// </summary>
    public string productId
    {
        get { return _productId.currentPlatformProductId; }
    }
    public ProductType productType { get { return _productType; } }

    /// <summary>
    /// Information about product ID / SKU in Android store and IOS store.
    /// </summary>
    [SerializeField]
    private ProductId _productId = default(ProductId);

    /// <summary>
    /// Which in-game items will this pack grant?
    /// </summary>
    [SerializeField]
    private QuestForBuds.BaseItem[] _inGameItems = default(QuestForBuds.BaseItem[]);
    /// <summary>
    /// The items this product grants. The array is returned directly, so callers can modify the
    /// serialized asset data.
    /// </summary>
    public QuestForBuds.BaseItem[] inGameItems { get { return _inGameItems; } }

    [SerializeField]
    private string _name = string.Empty;
    public string name { get { return _name; } }
}

/// <summary>
/// Stores product IDs in Android and IOS stores for a single item
/// </summary>
[Serializable]
public class ProductId
{
    /// <summary>
    /// ID in Android Store
    /// </summary>
    public string AndroidProductId
    {
        get { return _androidProductId; }

        set
        {
            _androidProductId = value;
        }
    }
    [SerializeField]
    protected string _androidProductId = string.Empty;

    /// <summary>
    /// ID in the IOS store
    /// </summary>
    public string iOSProductId
    {
        get
        {
            return _iOSProductId;
        }

        set
        {
            _iOSProductId = value;
        }
    }
    [SerializeField]
    protected string _iOSProductId = string.Empty;

    /// <summary>
    /// ID used for purchases (the Android store ID)
    /// </summary>
    public string currentPlatformProductId
    {
        // Returns the Android ID regardless of the running platform, so the iOS ID is stored but
        // not used here.
        get
        {
            return AndroidProductId;
        }
    }
}

/// <summary>
/// Contains information about what we can offer to buy
/// and the item we will receive as result for each purchase.
/// Why a ScriptableObject: This page can change a lot.
/// Disclaimer: Important assumption here is that you assign different product IDs for all of your store items in all of the distribution platforms you target (Android store and IOS store).
/// If that changes, there should be some kind of an additional layer to convert ID X into A in the store and B in IOS.
/// </summary>
[CreateAssetMenu(menuName = "Settings/Purchasing")]
public class PurchaseConfigurationData : ScriptableObject
{
    /// <summary>
    /// All possible products. One of each status
    /// </summary>
    public IEnumerable<ProductData> products { get { return _products; } }
    /// <summary>
    /// Product IDs should be unique across entries, since lookups by ID would otherwise be
    /// ambiguous.
    /// </summary>
    [SerializeField]
    private ProductData[] _products = default(ProductData[]);
}
