/*
 * The base asset for a kind of loot: it holds how many sprites to show, the sprite used, and the
 * tuning for the burst and drain phases, while subclasses decide how a payload is credited. Assets
 * are found by name through the data manager's loot configuration.
 */
using UnityEngine;
using ElriNix;

public abstract class LootType : ScriptableObject
{
    /// <summary>
    /// Zero or less makes the explosion use one sprite per spawn position instead.
    /// </summary>
    [SerializeField]
    [Tooltip("How many sprites should ideally appear when this type appears?")]
    private int _spriteCount;
    [SerializeField]
    private Sprite _displaySprite;

    public int spriteCount
    {
        get { return _spriteCount; }
    }
    public Sprite displaySprite
    {
        get { return _displaySprite; }
    }

    [Header("Explosion Settings")]
    [SerializeField]
    private float _explosionDuration = 0.2f;
    public float explosionDuration
    {
        get { return _explosionDuration; }
    }

    [SerializeField]
    private float _explosionStrength = 1.0f;
    public float explosionStrength
    {
        get { return _explosionStrength; }
    }

    [Header("Drain Settings")]
    [SerializeField]
    private float _maxSecondsToDrain = 3.0f;
    public float maxSecondsToDrain
    {
        get { return _maxSecondsToDrain; }
    }

    [SerializeField]
    private float _drainMaxStrength = 30.0f;
    public float drainMaxStrength
    {
        get { return _drainMaxStrength; }
    }

    /// <summary>
    /// Compared with the squared distance to the target center, not with a force.
    /// </summary>
    [SerializeField]
    private float _minForceToStayAlive = 0.02f;
    public float minForceToStayAlive
    {
        get { return _minForceToStayAlive; }
    }

    /// <summary>
    /// Read at a normalized drain time from 0 to 1 and multiplied by drainMaxStrength to give each
    /// step's pull.
    /// </summary>
    [SerializeField]
    private AnimationCurve _drainSpeed;
    public AnimationCurve drainSpeed
    {
        get { return _drainSpeed; }
    }

    public static LootType GetLootType(string name)
    {
        // Returns null when no configuration is loaded instead of failing.
        if (Singleton<DataManager>.Instance.lootConfigurationData == null)
        {
            return null;
        }
        return Singleton<DataManager>.Instance.lootConfigurationData.GetLootType(name);
    }

	public abstract void Give(object amountOrData);

    public abstract void RemoveOffset(object amountOrData, int groupId = QuestForBuds.CurrencyOffset.NO_GROUP_ID);

    public ILootTarget GetLootTarget()
    {
        // Uses the asset's name as the lookup key, so renaming the asset changes which HUD target
        // it finds.
        return EtSingletonComponent<LootHudManager>.Instance.GetTarget(this.name).GetComponent<ILootTarget>();
    }
}
