/*
 * Spawns loot items that burst out from given screen positions, then pulls them into a HUD target
 * and credits each item's share of the amount when it arrives. Explode starts SpawnItems as a
 * task. SpawnItems splits the amount over the sprites, spawns one display item per sprite, and
 * starts ExplosionCoroutine, which drives the physics. Each item carries two callbacks that remove
 * its LootSprite from an exploding list and a collecting list. SpawnItems waits for each list to
 * empty before firing onExplosionCompleted and then onAllItemsCollected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using ElriNix;
using SoltaVex.Core;
using SoltaVex.ThirdParty.TaskManager;
using SoltaVex.Services.Mentor;

public sealed class LootExplosion
{
    /// <summary>
    /// Gives where one burst item starts and how big it is; a null sprite falls back to the loot
    /// type's display sprite.
    /// </summary>
    public class Loot
    {
        public Sprite sprite;
        public Vector2 spawningWorldLocation = Vector2.zero;
        public Vector2 size = Vector2.zero;
    }

    /// <summary>
    /// Shared by every explosion: sprites are added when spawned and removed when collected, so
    /// GetItemsOfType sees only items still in flight.
    /// </summary>
    private static List<LootSprite> _lootSprites = new List<LootSprite>();

    /// <summary>
    /// Resolves the type by name through LootType.GetLootType, and returns null, spawning nothing,
    /// when no type is found.
    /// </summary>
    public static LootExplosion Explode(string type, float amount, List<Loot> loots, string layer = null, MentorInfo mentorInfo = null, Action onLootsSpawned = null, Action onExplosionCompleted = null, Action onAllItemsCollected = null, bool isOffset = false, int groupId = QuestForBuds.CurrencyOffset.NO_GROUP_ID)
    {
        var lootType = LootType.GetLootType(type);
        if (lootType == null)
        {
            return null;
        }

        return Explode(lootType, amount, loots, layer, mentorInfo, onLootsSpawned, onExplosionCompleted, onAllItemsCollected, isOffset, groupId);
    }

    /// <summary>
    /// Returns at once; the returned object holds no state of its own, so progress is reported only
    /// through the callbacks.
    /// </summary>
    public static LootExplosion Explode(LootType lootType, float amount, List<Loot> loots, string layer = null, MentorInfo mentorInfo = null, Action onLootsSpawned = null, Action onExplosionCompleted = null, Action onAllItemsCollected = null, bool isOffset = false, int groupId = QuestForBuds.CurrencyOffset.NO_GROUP_ID)
    {
        var explosion = new LootExplosion();
        TaskManager.CreateTask(explosion.SpawnItems(lootType, amount, loots, layer, mentorInfo, onLootsSpawned, onExplosionCompleted, onAllItemsCollected, isOffset, groupId)).Start();
        return explosion;
    }

    private IEnumerator SpawnItems(LootType lootType, float amount, List<Loot> loots, string layer, MentorInfo mentorInfo, Action onLootsSpawned, Action onExplosionCompleted, Action onAllItemsCollected, bool isOffset, int groupId = QuestForBuds.CurrencyOffset.NO_GROUP_ID)
    {
        float remainingAmout = amount;
        // The type's spriteCount wins when positive; otherwise there is one sprite per supplied
        // position.
        float lootCount = lootType.spriteCount > 0 ? lootType.spriteCount : loots.Count;
        // Each sprite gets the floored share: 100 over 3 sprites gives 33 each, and the remaining
        // 1 then goes to the last sprite, making it 34.
        var amountPerSprite = Mathf.Floor(amount / lootCount);

        var explodingSprites = new List<LootSprite>();
        var collectingSprites = new List<LootSprite>();
        // Both lists hold the same sprite objects, but the explode and collect handlers each
        // remove from only one of them, so the two waits below track the two phases separately.
        for (var lootI = 0; lootI < lootCount; ++lootI)
        {
            remainingAmout -= amountPerSprite;
            var lootSprite = new LootSprite(lootType, lootType.displaySprite, amountPerSprite);
            explodingSprites.Add(lootSprite);
            collectingSprites.Add(lootSprite);
        }

        // If we still have an amount remaining after division, that means we lost some amount in float division, assign it in the last sprite
        if (remainingAmout > 0)
        {
            var lastLootSprite = explodingSprites.LastOrDefault();
            if (lastLootSprite != null)
            {
                // amountOrData holds a boxed value, so it is unboxed, increased and boxed again.
                lastLootSprite.amountOrData = (float)lastLootSprite.amountOrData + remainingAmout;
            }
        }

        var spawnedItems = new List<LootItemDisplay>();
        int spawningPositionIndex = 0;
        var lootTarget = lootType.GetLootTarget();

        foreach (var lootSprite in explodingSprites.ToList())
        {
            // Positions are reused in turn: with 5 sprites and 2 positions, the sprites go to
            // positions 0, 1, 0, 1, 0.
            if (spawningPositionIndex == loots.Count)
            {
                spawningPositionIndex = 0;
            }
            var loot = loots[spawningPositionIndex];

            // Registered in the shared list before spawning; only the collect handler removes it
            // again.
            _lootSprites.Add(lootSprite);
            var spawned = LootItemDisplay.SpawnLootItem(
                lootType,
                loot.sprite != null ? loot.sprite : lootSprite.sprite,
                loot.spawningWorldLocation,
                loot.size,
                lootTarget,
                layer,
                GetHandleLootExplodedHandler(lootSprite, explodingSprites),
                GetHandleSpriteCollectedHandler(lootSprite, collectingSprites, isOffset, groupId)
            );
            spawnedItems.Add(spawned);
            spawningPositionIndex++;
        }

        // The physics runs as its own task; this coroutine only polls the lists that the item
        // callbacks shrink.
        TaskManager.CreateTask(ExplosionCoroutine(lootType, spawnedItems, lootTarget)).Start();
        if (onLootsSpawned != null)
        {
            onLootsSpawned();
        }

        // Polls once per frame until every item's explode callback has run, which
        // ExplosionCoroutine does for all items together after explosionDuration.
        while (explodingSprites.Count > 0)
        {
            yield return null;
        }

        if (onExplosionCompleted != null)
        {
            onExplosionCompleted();
        }

        // Empties as items reach the target, or when the drain time runs out, because
        // ExplosionCoroutine then calls onCollected for the leftovers.
        while (collectingSprites.Count > 0)
        {
            yield return null;
        }

        // Only currency loot of the three listed kinds, with mentor info supplied, sends a
        // currency event, and it carries the full original amount rather than the per-sprite
        // shares.
        var currencyLootType = lootType as CurrencyLootType;
        if (currencyLootType != null && mentorInfo != null)
        {
            switch (currencyLootType.currency)
            {
                case QuestForBuds.CurrencyType.Soft:
                case QuestForBuds.CurrencyType.Premium:
                case QuestForBuds.CurrencyType.Ascension:
                    {
                        mentorInfo.currencyName = CurrencyEventManager.GetCurrencyName(currencyLootType.currency);
                        mentorInfo.amount = amount;

                        Singleton<CurrencyEventManager>.instance.SendCurrencyEvent(mentorInfo);
                    }
                    break;
            }
        }

        // Plays once per explosion after all items have landed, not once per item.
        EtSingletonComponent<AudioManager>.instance.PlaySound("LootHitHud", -1, 1f);

        if (onAllItemsCollected != null)
        {
            onAllItemsCollected();
        }
    }

    /// <summary>
    /// Builds the closure given to each item as onExplosionCompleted; it only removes the sprite,
    /// so that SpawnItems can see the burst phase end.
    /// </summary>
    private Action GetHandleLootExplodedHandler(LootSprite lootSprite, List<LootSprite> explodingList)
    {
        return () =>
        {
            explodingList.Remove(lootSprite);
        };
    }

    /// <summary>
    /// Builds the onCollected closure: it credits this sprite's share, by offset when isOffset is
    /// set and through Give otherwise, then drops the sprite from the shared list and from the
    /// collecting list that SpawnItems waits on.
    /// </summary>
    private Action GetHandleSpriteCollectedHandler(LootSprite lootSprite, List<LootSprite> currentExplosion, bool isOffset, int groupId = QuestForBuds.CurrencyOffset.NO_GROUP_ID)
    {
        return () =>
        {
            if (isOffset)
            {
                lootSprite.lootType.RemoveOffset(lootSprite.amountOrData, groupId);
            }
            else
            {
                Debug.LogWarning("LootExplosion: credit the player with some kind of reward without using the offse system. This is not recommanded. Possible mentor data loss.");
                lootSprite.lootType.Give(lootSprite.amountOrData);
            }

            _lootSprites.Remove(lootSprite);
            currentExplosion.Remove(lootSprite);
        };
    }

    /// <summary>
    /// Runs in two phases: an impulse burst lasting explosionDuration with box colliders on, then a
    /// drain that pulls each item toward the target's center until it is close enough or
    /// maxSecondsToDrain runs out. Collected entries are removed from items in place.
    /// </summary>
    public static IEnumerator ExplosionCoroutine(LootType lootType, List<LootItemDisplay> items, ILootTarget target)
    {
        target.OnCollectableItemSpawned();
        
        foreach (var item in items)
        {
            var col = item.gameObject.GetComponent<BoxCollider2D>();
            if (col != null)
            {
                col.enabled = true;
            }
        }

        float explodeStrength = lootType.explosionStrength;
        foreach (var item in items)
        {
            // The impulse is straight up plus a random vector inside the unit circle, both scaled
            // by explosionStrength, so items fan out upward with some spread.
            item.rigidbody.AddForce(
                Vector2.up * explodeStrength 
                + UnityEngine.Random.insideUnitCircle * explodeStrength,
                ForceMode2D.Impulse
            );
        }

        float elapsed = 0;
        while (elapsed < lootType.explosionDuration)
        {
            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Fires every item's explode callback at once, which lets SpawnItems raise
        // onExplosionCompleted.
        foreach (var item in items)
        {
            if (item.onExplosionCompleted != null)
            {
                item.onExplosionCompleted();
            }
        }

        foreach (var item in items)
        {
            var col = item.gameObject.GetComponent<BoxCollider2D>();
            if (col != null)
            {
                col.enabled = false;
            }
        }

        elapsed = 0;
        float grabForce = 0;
        var targetRect = target.GetLootTargetWorldRect();
        foreach (var item in items)
        {
            // collided marks items already handled so the drain loop skips them, and it is reset
            // here because pooled items may carry it over.
            item.collided = false;
            item.targetCollider.transform.position = targetRect.center.ToVector3();
        }

        // The loop's time limit is maxSecondsToDrain, which also scales the curve input.
        while (elapsed < lootType.maxSecondsToDrain)
        {
            // grabForce is computed once per physics step and shared by all items: at elapsed 1.5
            // with a 3 second limit, the curve is read at 0.5 and scaled by drainMaxStrength.
            var firstCalculation = true;
            for (int itemIndex = 0; itemIndex < items.Count ; ++itemIndex) 
            {
                var item = items[itemIndex];
                if (!item.collided)
                {
                    item.targetCollider.transform.position = targetRect.center.ToVector3();
                    // Velocity is zeroed every step, so each step's motion comes from the fresh
                    // pull rather than from accumulated momentum.
                    item.rigidbody.velocity = Vector3.zero;
                    var forceDirection = targetRect.center - (Vector2)item.transform.position;
                    // minForceToStayAlive is compared with the squared distance to the center, so
                    // at the default of 0.02 an item counts as arrived once it is closer than
                    // about 0.14 world units.
                    if (forceDirection.sqrMagnitude >= lootType.minForceToStayAlive)
                    {
                        if (firstCalculation)
                        {
                            float normalizedTime = Mathf.Clamp01(elapsed / lootType.maxSecondsToDrain);
                            grabForce = lootType.drainMaxStrength * lootType.drainSpeed.Evaluate(normalizedTime);
                            firstCalculation = false;
                        }
                        item.rigidbody.AddForce(forceDirection.normalized * grabForce);
                    }
                    else
                    {
                        item.collided = true;
                        if (item.onCollected != null)
                        {
                            target.DidCollect();
                            item.onCollected();
                        }
                        item.Recycle();
                        // Removing an item shifts later entries down by one, so the index steps
                        // back to visit the entry that moved into this slot.
                        items.Remove(item);
                        itemIndex--;
                    }
                }
            }

            elapsed += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Items still in flight when time runs out are credited and recycled anyway, so their
        // rewards still reach the player.
        foreach (var item in items)
        {
            if (item.onCollected != null)
            {
                target.DidCollect();
                item.onCollected();
            }
            item.Recycle();
        }
    }

    /// <summary>
    /// Returns a lazily evaluated query over the shared list, filtered when it is enumerated, not a
    /// copy.
    /// </summary>
    public static IEnumerable<LootSprite> GetItemsOfType(LootType lootType)
    {
        return _lootSprites.Where(x => x.lootType == lootType);
    }

    public static void CollectAllItems()
    {
    }

    /// <summary>
    /// Only forgets the tracked sprites; spawned display objects and running tasks are left as they
    /// are.
    /// </summary>
    public static void DestroyAllItems()
    {
        _lootSprites.Clear();
    }
}
