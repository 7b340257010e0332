/*
 * Holds backend connection settings as an asset created from the Settings/Backend menu: a key,
 * root addresses and the route strings for starting a session, loading and saving user data, and
 * claimed credit. All values are set in the Inspector and exposed through read-only properties.
 */
using ElriNix;
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/Backend")]
public class BackendSettings : ScriptableObject
{
    [SerializeField] string _secretKey;
    [SerializeField] string _rootUri_DEV;
    [SerializeField] string _rootUri_STAGE;
    [SerializeField] string _rootUri_PROD;

    [SerializeField] string _startSessionRoute;
    [SerializeField] string _loadUserDataRoute;
    [SerializeField] string _saveUserDataRoute;
    [SerializeField] string _claimedCreditRoute;

    public string secretKey {
        get { return _secretKey; }
    }

    /// <summary>
    /// Returns only the _rootUri_PROD value.
    /// </summary>
    public string rootUri {
        get { return _rootUri_PROD; }
    }

    public string startSessionRoute {
        get { return _startSessionRoute; }
    }

    public string loadUserDataRoute {
        get { return _loadUserDataRoute; }
    }

    public string saveUserDataRoute {
        get { return _saveUserDataRoute; }
    }

    public string claimedCreditRoute {
        get { return _claimedCreditRoute; }
    }
}
