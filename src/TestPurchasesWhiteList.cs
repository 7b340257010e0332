using System.Collections.Generic;
using UnityEngine;
using SoltaVex.Core;

[CreateAssetMenu( menuName = "Settings/Test purchases white list" )]
public class TestPurchasesWhiteList : ScriptableObject
{
    /// <summary>
    /// Returns the raw serialized array, which may be null or contain empty entries. Only
    /// isAuthorizedForTestPurchases filters them.
    /// </summary>
    public string[] authorizedPlayerIDs { 
        get {
            return _authorizedPlayerIds;
        } 
    }
    [SerializeField]
    // Obtain player IDs in the Google admin console (Android) or iTunesConnect (IOS!)
    private string[] _authorizedPlayerIds = default(string[]);

    private HashSet< string > _playerIDHashSet;

    public bool isAuthorizedForTestPurchases()
    {
        // No 100% sure about init order, initialising HashSet JIT to avoid issues with HashSet being initialised in Awake and this method being called before it
        if ( _playerIDHashSet == null)
        {
            // The set is filled only once, so IDs added to the array after the first call are
            // ignored until the asset reloads.
            _playerIDHashSet = new HashSet<string>(); // A hashset for faster checking
            if ( _authorizedPlayerIds != null )
            {
                // initialise hash set
                foreach ( var pid in _authorizedPlayerIds )
                {
                    // Empty IDs are skipped, so a blank player ID never matches an empty entry.
                    if ( !string.IsNullOrEmpty( pid ) && !_playerIDHashSet.Contains( pid ) )
                    {
                        _playerIDHashSet.Add( pid );
                    }
                }
            }
        }

        return _playerIDHashSet.Contains( PlayerID.GetPlayerID() );
    }
}
