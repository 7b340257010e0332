using System;
using UnityEngine;

namespace SoltaVex.Core {
	/// <summary>
	/// Used to mark object lists as needing to be loaded from a seperate sheet
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false)]
	public class CSVListField : PropertyAttribute {
		/// <summary>
		/// Attribute to mark a list as needing to be loaded from it's own CSV file
		/// </summary>
		public CSVListField() {
		}
	}
}
