/// <summary>
/// The rewarded video ads. The names are also save keys, so keep their spelling.
/// </summary>
public enum VideoAdType
{
    EpsMultiplierVideoAd,
    GrowDurationMultiplierVideoAd,
    FreeCrateVideoAd,
    CharacterOfTheDayVideoAd
}
