/*
 * Completes once the wallet reports a balance of the configured currency at or above a fixed
 * target. Progress is read live from user data, so there is nothing to save or load.
 */
using UnityEngine;
using ElriNix;
using QuestForBuds;

public class AbsoluteCurrencyGoal : Goal {

    [SerializeField] CurrencyType _currency = 0;
    [SerializeField] float _absoluteTarget = 0;

    protected override void Initialize() {
        CdGameManager.instance.userData.wallet.onAmountChanged += OnCurrencyAmountChangedHandler;
    }

    void OnCurrencyAmountChangedHandler(QuestForBuds.CurrencyType type, float amount) {
        if (type != _currency)
            return;

        // The check uses the amount carried by the event; with a target of 500, a change to 520
        // completes the goal and 499 does not.
        if (amount >= _absoluteTarget) {
            CdGameManager.instance.userData.wallet.onAmountChanged -= OnCurrencyAmountChangedHandler;
            Complete();
        }
    }

    public override int GetCurrentProgress() {
        return (int)CdGameManager.instance.userData.GetCurrencyAmount(_currency);
    }

    public override int GetRequiredProgress() {
        return (int)_absoluteTarget;
    }

    public override void SaveProgress() {}
    public override void LoadProgress() {}
}
