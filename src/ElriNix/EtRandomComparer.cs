using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNix
{
    public class EtRandomComparer<T> : IComparer<T>
    {
        private Dictionary<T, float> _keys = new Dictionary<T, float>();

        /// <summary>
        /// Each item draws one random key the first time it is compared, and items compare by
        /// their keys. This is meant only for shuffling through a sort, with a new comparer for
        /// each shuffle.
        /// </summary>
        public int Compare(T pFirst, T pSecond)
        {
            return GetKey(pFirst).CompareTo(GetKey(pSecond));
        }

        private float GetKey(T pItem)
        {
            float key;
            if (!_keys.TryGetValue(pItem, out key))
            {
                key = Random.value;
                _keys[pItem] = key;
            }
            return key;
        }
    }
}
