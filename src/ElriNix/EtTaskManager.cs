/*
 * Auto-created singleton component that passes itself to each new EtCoroutine it creates.
 */
namespace ElriNix
{
	public class EtTaskManager : EtAutoSingletonComponent<EtTaskManager>
	{
		public EtTaskManager()
		{
		}
		public EtCoroutine CreateTask()
		{
			return new EtCoroutine(this);
		}
	}
}
