/// <summary>
/// How an upgrade goal is counted; see UpgradeGoalTypeExtensions.
/// </summary>
public enum UpgradeGoalType
{
    Absolute,
    Relative,
    OverTime
}
