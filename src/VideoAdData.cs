/*
 * Holds the inspector-set parameters of one kind of video ad, all exposed read-only: its
 * VideoAdType, a reward item, a float multiplier, an active time and a cooldown in seconds, and a
 * description. VideoAdSettings finds an instance by matching videoAdType.
 */
using UnityEngine;
using QuestForBuds;

public class VideoAdData : ScriptableObject
{
    public VideoAdType videoAdType { 
        get {
            return _videoAdType;
        } 
    }
    [SerializeField]
    protected VideoAdType _videoAdType = VideoAdType.EpsMultiplierVideoAd;

    public BaseItem reward { 
        get {
            return _reward;
        } 
    }
    [SerializeField]
    protected BaseItem _reward = default(BaseItem);

    public float multiplier { 
        get {
            return _multiplier;
        } 
    }
    /// <summary>
    /// Defaults to 1.0, and both durations default to 0, when not set in the asset.
    /// </summary>
    [SerializeField]
    protected float _multiplier = 1.0f;
    
    public double activeSeconds
    {
        get
        {
            return _activeSeconds;
        }
    }
    [SerializeField]
    protected double _activeSeconds = 0;

    public double cooldownSeconds
    {
        get
        {
            return _cooldownSeconds;
        }
    }
    [SerializeField]
    protected double _cooldownSeconds = 0;

    public string description { 
        get {
            return _description;
        } 
    }
    [SerializeField]
    protected string _description = string.Empty;
}
