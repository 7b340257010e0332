using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Core {
	public static class ListExtensions {
		/// <summary>
		/// Fisher-Yates list shuffle.
		/// Preforms in place randomization of a list using UnityEngine.Random
		/// </summary>
		/// <typeparam name="T">the type of the list (inferred)</typeparam>
		/// <param name="list">the actual list being shuffled</param>
		public static void Shuffle<T>(this IList<T> list) {
			// An empty or one-item list is left unchanged.
			int n = list.Count;
			while( n > 1 ) {
				// The integer Range excludes n, so k is in [0, n-1]. The item can stay in place,
				// as the shuffle needs.
				int k = UnityEngine.Random.Range(0, n);
				n--;
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}
	}
}
