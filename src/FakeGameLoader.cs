/*
 * When CdGameManager is not available, Awake spawns the game controller prefab, and Start, which
 * runs after Awake, then marks the scene as loaded in place of GameLoader.
 */
using UnityEngine;
using ElriNix;
using QuestForBuds;

public class FakeGameLoader : MonoBehaviour
{
    [SerializeField]
    private GameObject _gameControllerPrefab;

    private bool isFakeLoading = false;

    private void Awake()
    {
        if (!CdGameManager.isAvailable())
        {
            Instantiate(_gameControllerPrefab);
            isFakeLoading = true;
        }
    }

    private void Start()
    {
        if (isFakeLoading)
        {
            CdGameManager.Instance.isSceneLoaded = true;
        }
    }
}
