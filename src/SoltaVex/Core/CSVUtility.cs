using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SoltaVex.Services.Debugging;

namespace SoltaVex.Core {
	/// <summary>
	/// Utility for loading and saving CSV content
	/// </summary>
	public static class CSVUtility{
		#region Utility

		/// <summary>
		/// Register a delegate to support type conversions
		/// </summary>
		/// <param name="type">Type of the delegate converter</param>
		/// <param name="importDelegate">Converter for CSV->Object</param>
		/// <param name="exportDelegate">Converter for Object->CSV</param>
		public static void RegisterTypeForImportExport(Type type, Delegate importDelegate, Delegate exportDelegate) {
			// The first registration for a type wins. Later calls for the same type are ignored on
			// each side separately.
			if(!_registeredImportTypes.ContainsKey(type))
				_registeredImportTypes.Add(type, importDelegate);
			if(!_registeredExportTypes.ContainsKey(type))
				_registeredExportTypes.Add(type, exportDelegate);
		}

		/// <summary>
		/// Static, so the converters are shared across all imports and exports for the whole app
		/// session.
		/// </summary>
		private static Dictionary<Type, Delegate> _registeredImportTypes = new Dictionary<Type, Delegate>();
		private static Dictionary<Type, Delegate> _registeredExportTypes = new Dictionary<Type, Delegate>();

		public const string EDITOR_PREF_CSV_IMPORT_PATH_KEY = "csvImportPath";
		public const string EDITOR_PREF_CSV_EXPORT_PATH_KEY = "csvExportPath";

		private static string _csvExportFolder = string.Empty;
		private static string _csvImportFolder = string.Empty;
		#endregion

		#region Import/Export Methods

		/// <summary>
		/// Import a list of objects from a csv file
		/// </summary>
		/// <typeparam name="T">The type of the data objects that will be put in the generic list</typeparam>
		/// <param name="path">The directory path to the CSV file. If empty, will use the value in unity EditorPrefs</param>
		/// <param name="fileName">The name of CSV file.</param>
		/// <param name="objects">The generic list that the object data from the CSV file will be put into</param>
		public static void ImportFromCSVFile<T>(string path, string fileName, List<T> objects) where T : ICSVObject {
			//NOTE: DISABLED
		}

		/// <summary>
		/// Export a list of objects to a CSV file
		/// </summary>
		/// <typeparam name="T">The type of the data object that will be put in the CSV file</typeparam>
		/// <param name="path">The directory path to where to save the file. If empty, will use the value in unity EditorPrefs</param>
		/// <param name="fileName">The name of CSV file.</param>
		/// <param name="objects">The generic list of data objects to put into the CSV file</param>
		public static void ExportToCSVFile<T>(string path, string fileName, List<T> objects) where T : ICSVObject {
			//NOTE: DISABLED
		}
		#endregion
	}
}
