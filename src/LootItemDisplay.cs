/*
 * A pooled display object for one loot item, holding its image, physics body, target collider and
 * the two callbacks the explosion coroutine fires. SpawnLootItem takes an instance from the pool
 * under the LootHudManager object, sizes, places and layers it, and wires in the callbacks.
 */
using ElriNix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using UnityEngine;
using SoltaVex.ThirdParty.TaskManager;

public class LootItemDisplay : MonoBehaviour
{
    public delegate IEnumerator LootAnimationCoroutine(LootType lootType, LootItemDisplay item, ILootTarget target);
    /// <summary>
    /// Read from the loot configuration on the first spawn and reused after that.
    /// </summary>
    private static GameObject _itemDisplayPrefab;

    [SerializeField]
    private Image _spriteImage;
    public Image spriteImage
    {
        get { return _spriteImage; }
    }

    [SerializeField]
    private Rigidbody2D _rigidbody;
    public Rigidbody2D rigidbody{ 
        get { return _rigidbody; }
    }

    [SerializeField]
    private Collider2D _targetCollider;
    public Collider2D targetCollider {
        get { return _targetCollider; } 
    }


    /// <summary>
    /// Set by the drain loop once the item reaches its target; the drain phase clears it before it
    /// starts.
    /// </summary>
    [HideInInspector]
    public bool collided = false;

    public Action onExplosionCompleted;
    public Action onCollected;

    internal static LootItemDisplay SpawnLootItem(LootType lootType, Sprite sprite, Vector3 spawningPosition, Vector2 lootSize, ILootTarget target, string layer, Action onExplosionCompleted, Action onCollected)
    {
        _itemDisplayPrefab = _itemDisplayPrefab ?? Singleton<DataManager>.Instance.lootConfigurationData.lootItemPrefab;
        var item = ObjectPoolExtensions.Spawn(_itemDisplayPrefab, EtSingletonComponent<LootHudManager>.Instance.transform, spawningPosition, false).GetComponent<LootItemDisplay>();
        // Disabled on each spawn, so a reused pooled item starts with its target collider off.
        item._targetCollider.enabled = false;
        item.transform.localScale = Vector3.one;
        // Size is applied only when the object has a RectTransform.
        var rect = item.transform as RectTransform;
        if (rect != null)
        {
            rect.sizeDelta = lootSize;
        }

        // A null or empty layer leaves the prefab's own layer in place.
        if (!string.IsNullOrEmpty(layer))
        {
            item.gameObject.layer = LayerMask.NameToLayer(layer);
        }

        item.transform.position = spawningPosition;
        item._spriteImage.sprite = sprite;
        item.onExplosionCompleted = onExplosionCompleted;
        item.onCollected = onCollected;
        return item;
    }
}
