/*
 * Stores one quest's name and progress count as properties of a generic store object, under the
 * keys name and progress.
 */
using SoltaVex.GenericStore;

namespace QuestForBuds
{
	public class QuestProgressRecord : GSObject
	{
		public QuestProgressRecord()
		{

		}

		public QuestProgressRecord(string name, int progress)
		{
			Name = name;
			Progress = progress;
		}

		public string Name
		{
			get
			{
				// No default value is passed here, unlike Progress, which falls back to 0.
				return GetProperty<string>("name");
			}
			set
			{
				SetProperty<string>(value, "name");
			}
		}

		public int Progress
		{
			get
			{
				return GetProperty<int>(0, "progress");
			}
			set
			{
				SetProperty<int>(value, "progress");
			}
		}
	}
}
