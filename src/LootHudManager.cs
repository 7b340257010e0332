/*
 * A scene singleton that maps loot type names to the HUD objects their loot flies to, built from
 * an inspector list into a dictionary at Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using ElriNix;

public class LootHudManager : EtSingletonComponent<LootHudManager>
{
    [Serializable]
    private class LootTargetMapping
    {
        public string lootTypeName;

        [Tooltip("Must have a MonoBehaviour implementing ILootTarget.")]
        public GameObject target;
    }

    [SerializeField]
    private List<LootTargetMapping> _lootTargets;
    private Dictionary<string, GameObject> _lootTargetLookup;

    public void Start()
    {
        // ToDictionary throws on duplicate names, and GetTarget throws for an unmapped name or
        // when called before Start.
        _lootTargetLookup = _lootTargets.ToDictionary(x => x.lootTypeName, x => x.target);
    }

    public GameObject GetTarget(string lootTypeName)
    {
        return _lootTargetLookup[lootTypeName];
    }
}
