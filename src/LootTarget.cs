/*
 * A loot target that reports its RectTransform's world rectangle and ignores spawn and collect
 * notifications.
 */
using UnityEngine;
using SoltaVex.Core;

public class LootTarget : MonoBehaviour, ILootTarget
{
    private RectTransform _rect;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    public Rect GetLootTargetWorldRect()
    {
        return _rect.GetWorldRect();
    }

    public void OnCollectableItemSpawned()
    {
    }

    public void DidCollect()
    {
    }
}
