/*
 * Holds a campaign's quests and exposes them as a read-only view, so callers cannot change the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[CreateAssetMenu(menuName = "Data/Campaigns/Campaign")]
public class Campaign : ScriptableObject
{
    [SerializeField] List<Quest> _quests = null;

    public ReadOnlyCollection<Quest> quests { get { return _quests.AsReadOnly(); } }
}
