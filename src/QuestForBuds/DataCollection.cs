using System;
using System.Collections.Generic;
using UnityEngine;
using SoltaVex.Core;

namespace QuestForBuds
{
    /// <summary>
    /// One category of the Database: its assets by name. Values keeps the designer's order, which is
    /// the index cards are looked up by.
    /// </summary>
    [Serializable]
    public class DataCollection : SerializableDictionary<string, ScriptableObject>
    {
        #region Accessors

        public new List<ScriptableObject> Values
        {
            get { return (List<ScriptableObject>)base.Values; }
        }

        #endregion
    }
}
