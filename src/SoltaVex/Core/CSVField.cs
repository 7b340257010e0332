using System;
using UnityEngine;

namespace SoltaVex.Core {
	/// <summary>
	/// Mark a field as a CSV field
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false)]
	public class CSVField : PropertyAttribute {

		/// <summary>
		/// Null by default when no header is passed.
		/// </summary>
		private readonly string _header;
		private readonly bool _expand;

		public string Header { get { return _header; } }
		public bool Expand { get { return _expand; } }

		/// <summary>
		/// Mark a class field as a CSV field
		/// </summary>
		/// <param name="header">Column header in the CSV for this field</param>
		public CSVField( string header = null, bool expand = false ) {
			// Expand defaults to false.
			_header = header;
			_expand = expand;
		}
	}
}
