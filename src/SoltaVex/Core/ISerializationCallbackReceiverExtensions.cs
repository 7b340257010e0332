/*
 * Flattens a dictionary into parallel key and value arrays and rebuilds it from them, for types
 * that implement Unity's serialization callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoltaVex.Core {
	public static class ISerializationCallbackReceiverExtensions {
		public static void writeDictionary<TKey, TValue>(this ISerializationCallbackReceiver self, Dictionary<TKey, TValue> dict, ref TKey[] keysField, ref TValue[] valueField) {

			keysField = dict.Keys.ToArray();
			valueField = dict.Values.ToArray();
		}

		public static void readDictionary<TKey, TValue>(this ISerializationCallbackReceiver self, ref Dictionary<TKey, TValue> dict, TKey[] keysField, TValue[] valueField) {
			// Clears first and pairs the arrays by index, so valueField must be at least as long
			// as keysField, and a repeated key makes Dictionary.Add throw.
			dict.Clear();
			for(int i = 0; i < keysField.Length; i++) {
				dict.Add(keysField[i], valueField[i]);
			}
		}
	}
}
