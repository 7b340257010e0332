/*
 * Refers to a character by name and resolves it to that character's root GameObject through the
 * delegate. Equality and hashing use only the name, so separate instances naming one character are
 * equal. Clone makes a fresh instance with the same name.
 */
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints
{
	public class PlotPointCharacterReference : PlotPointObjectReference
	{
        [SerializeField, ContextCharacter]
        private string _character;

        public string character { get { return _character; } }


		public PlotPointCharacterReference()
		{}

        public static PlotPointCharacterReference Create(string character)
        {
	        PlotPointCharacterReference newCharacter = ScriptableObject.CreateInstance<PlotPointCharacterReference>();
			newCharacter._character = character;
			return newCharacter;
        }

		public override GameObject Resolve(IPlotPointDelegate del)
		{
			return del.LookupCharacterRoot(_character);
		}

        public override string ToString()
        {
            return _character;
        }

		public override PlotPointObjectReference Clone()
		{
		    return Create(_character);
		}

		public override bool Equals(object o)
		{
			PlotPointCharacterReference refr = o as PlotPointCharacterReference;
			// Matches only other character references; two null names count as equal.
			return refr != null && refr._character == _character;
		}

		public override int GetHashCode()
		{
			// Null names hash to 0, consistent with Equals.
			return _character != null ? _character.GetHashCode() : 0;
		}
	}
}
