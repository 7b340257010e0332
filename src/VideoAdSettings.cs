/*
 * Keeps an inspector-assigned array of VideoAdData assets and returns the one for a requested
 * VideoAdType.
 */
using SoltaVex.Core;
using UnityEngine;

[CreateAssetMenu( menuName = "Settings/Video Ads")]
public class VideoAdSettings : ScriptableObject
{
    [SerializeField]
    [ScriptableObjectInspector( true, true, false )]
    [Space]
    private VideoAdData[] _videoAdTypes = default( VideoAdData[] );

    public VideoAdData GetVideoAdData(VideoAdType videoAdType)
    {
        VideoAdData videoAdData = null;
        // Linear scan that stops at the first match, so a later entry with the same type is never
        // returned; null when nothing matches.
        for ( int i = 0; i < _videoAdTypes.Length; ++i )
        {
            if ( _videoAdTypes[ i ].videoAdType == videoAdType )
            {
                videoAdData = _videoAdTypes[ i ];
                break;
            }
        }

        return videoAdData;
    }
}
