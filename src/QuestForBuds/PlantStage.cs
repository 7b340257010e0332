namespace QuestForBuds
{
    /// <summary>
    /// The full-grown plant stages that carry buds: PlantView steps a plant through stages 1 to 10
    /// and buds show in the last four.
    /// </summary>
    public enum PlantStage
    {
        GrownUp1 = 7,
        GrownUp2 = 8,
        GrownUp3 = 9,
        GrownUp4 = 10
    }
}
