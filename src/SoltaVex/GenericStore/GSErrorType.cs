/*
 * Names the kinds of error a store load or save can report.
 */
namespace SoltaVex.GenericStore
{
	public enum GSErrorType
	{
		LoadFailed,
		SaveFailed,
		SaveTampered
	}
}
