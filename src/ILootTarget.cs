using UnityEngine;

/// <summary>
/// A HUD spot that flying loot heads for (LootTarget); LootHudManager maps loot type names to them.
/// </summary>
public interface ILootTarget
{
    /// <summary>
    /// Where items fly to, in world space.
    /// </summary>
    Rect GetLootTargetWorldRect();
    /// <summary>
    /// Called once when a burst of items for this target has been spawned.
    /// </summary>
    void OnCollectableItemSpawned();
    /// <summary>
    /// Called for each item that reaches the target and is credited.
    /// </summary>
    void DidCollect();
}
