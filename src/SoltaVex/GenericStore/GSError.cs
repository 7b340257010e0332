/*
 * Read-only error result pairing a GSErrorType with a message, as returned by
 * GSObject.BuildFromStorage.
 */
namespace SoltaVex.GenericStore
{
	public class GSError
	{
		public GSErrorType type
		{
			get;
			private set;
		}
		public string message
		{
			get;
			private set;
		}
		public GSError(GSErrorType type, string message)
		{
			this.type = type;
			this.message = message;
		}
	}
}
