using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNix
{
    public class EtRandomComparer<T> : IComparer<T>
    {
        /// <summary>
        /// The result is random and inconsistent: comparing an item with itself can return nonzero.
        /// This is meant only for shuffling through a sort.
        /// </summary>
        public int Compare(T pFirst, T pSecond)
        {
            int result = Random.Range(0, 2);
            return result == 0 ? -1 : 1;
        }
    }
}
