using ElriNix;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SoltaVex.Core;
using System.Collections.ObjectModel;

/// <summary>
/// Loot settings asset holding loot types and the pooled loot item prefab.
/// </summary>
[CreateAssetMenu(menuName = "Settings/Loot Configuration Settings")]
public class LootConfigurationSettings : ScriptableObject
{
    #region Members (Serialized)

    [ScriptableObjectInspector(true, true, false)]
    [SerializeField, Space] private List<LootType> _lootTypes;

    [Header("Prefabs")]
    [SerializeField] private GameObject _lootItemPrefab;
    [SerializeField] private int _lootItemPoolSize;

    #endregion Members (Serialized)

    #region Members (Private)

    /// <summary>
    /// Cache that allows us to do quick lookups of loot types via Name
    /// </summary>
    private Dictionary<string, LootType> _lootTypeLookup;

    #endregion Members (Private)

    #region Properties

    public ReadOnlyCollection<LootType> lootTypes { get { return _lootTypes.AsReadOnly(); } }

    public GameObject lootItemPrefab { get { return _lootItemPrefab; } }
    public int lootItemPoolSize { get { return _lootItemPoolSize; } }

    #endregion Properties

    #region Methods
    /// <summary>
    /// Given a name, returns a corresponding instance of "LootType" or null. Uses a cache to ensure fastest possible lookup.
    /// </summary>
    public LootType GetLootType(string name)
    {
        // The lookup is built on first use and never rebuilt, so list changes after that are not
        // reflected. Duplicate names make ToDictionary throw.
        if (_lootTypeLookup == null)
        {
            //if we have any null entries (this shouldn't really be possible)... filter them out before ToDictionary does.
            _lootTypeLookup = _lootTypes.Where(x => x != null).ToDictionary(k => k.name, v => v);
        }
        // The indexer throws KeyNotFoundException for an unknown name rather than returning null.
        return _lootTypeLookup[name];
    }

    [RuntimeInitializeOnLoadMethod]
    private static void OnRuntimeInitialize()
    {
        // Pool creation waits for the data manager because the settings asset is reached through
        // it.
        DataManager.Instance.onInitialized += CreatePool;
    }

    private static void CreatePool()
    {
        LootConfigurationSettings lootConfigurationSettings = DataManager.Instance.lootConfigurationData;
        lootConfigurationSettings._lootItemPrefab.CreatePool(lootConfigurationSettings._lootItemPoolSize);

        // Unsubscribes so a later initialisation does not create a second pool.
        DataManager.Instance.onInitialized -= CreatePool;
    }
    #endregion Methods
}
