namespace SoltaVex.Services.Debugging
{
	/// <summary>
	/// The services' log, written through Unity's; callers decide themselves how much to log.
	/// </summary>
	public static class Debug
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogWarning(string message)
		{
			UnityEngine.Debug.LogWarning(message);
		}
	}
}
