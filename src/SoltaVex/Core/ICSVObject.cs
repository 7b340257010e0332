namespace SoltaVex.Core {
	/// <summary>
	/// Marks a type whose CSVField/CSVListField fields CSVUtility imports and exports.
	/// </summary>
	public interface ICSVObject {
	}
}
