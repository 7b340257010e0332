/*
 * Defines a loot type backed by a currency: Give adds the amount straight to the user's balance,
 * while RemoveOffset adds it to the wallet's currency offset for a group.
 */
using UnityEngine;

using ElriNix;
using QuestForBuds;

[CreateAssetMenu(menuName="Loot Types/Currency Loot")]
public class CurrencyLootType : LootType
{
    [SerializeField]
    private CurrencyType _currency;
    public CurrencyType currency
    {
        get { return _currency; }
    }

    public override void Give(object amountOrData)
    {
        // The payload must be a boxed float; any other payload type throws an InvalidCastException
        // here.
        var amount = (float)amountOrData;
        CdGameManager.Instance.userData.UpdateCurrencyAmount(_currency, amount, null);
    }

    public override void RemoveOffset(object amountOrData, int groupId = CurrencyOffset.NO_GROUP_ID)
    {
        var amount = (float)amountOrData;
        CdGameManager.Instance.userData.wallet.AddCurrencyOffset(_currency, amount, groupId);
    }
}
