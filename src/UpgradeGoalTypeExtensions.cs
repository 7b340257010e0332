/// <summary>
/// Defines how upgrade goals judge a level. Absolute compares the current level with the goal,
/// Relative compares the gain since the start level, and any other type is never satisfied and
/// reports 0 progress. For example, with goal 2, start 3 and current 4, Absolute is satisfied (4
/// &gt;= 2) but Relative is not (4 - 3 = 1 &lt; 2).
/// </summary>
public static class UpgradeGoalTypeExtensions
{
    public static bool isSatisfied(this UpgradeGoalType type, int goal, int startLevel, int currentLevel)
    {
        switch(type)
        {
            case UpgradeGoalType.Absolute:
                return currentLevel >= goal;
            case UpgradeGoalType.Relative:
                return (currentLevel - startLevel >= goal);
            default:
                return false;
        }
    }

    public static int getCurrentProgress(this UpgradeGoalType type, int goal, int startLevel, int currentLevel)
    {
        switch(type)
        {
            case UpgradeGoalType.Absolute:
                return currentLevel;
            case UpgradeGoalType.Relative:
                return currentLevel - startLevel;
            default:
                return 0;
        }
    }
}
