/*
 * Holds the player's saved state for one owned card: its name, unlocked and new-label flags, level
 * and count. The unlocked, level and count setters raise matching events so listeners can react to
 * changes.
 */
using ElriNix;
using SoltaVex.GenericStore;
using System;

namespace QuestForBuds
{
	public class UserCardRecord : GSObject
	{
		public UserCardRecord()
		{

		}

		public string cardName
		{
			get
			{
				return (GetProperty<string>(string.Empty, "cardName"));
			}
			set
			{
				SetProperty<string>(value, "cardName");
			}
		}

		public bool isUnlocked
		{
			get
			{
				return GetProperty<bool>(false, "isUnlocked");
			}
			set
			{
				// The event fires only when SetProperty returns true, and listeners receive the
				// record itself.
				if (SetProperty<bool>(value, "isUnlocked")) { if(onUnlocked != null) { onUnlocked(this); } }
			}
		}

		public bool isNewLabelActive
		{
			get
			{
				return GetProperty<bool>(false, "isNewLabelActive");
			}
			set
			{
				SetProperty<bool>(value, "isNewLabelActive");
			}
		}

		public int level
		{
			get
			{
				return GetProperty<int>(0, "level");
			}
			set
			{
				// Listeners get the new level; PlantData reads this level to scale manager
				// bonuses.
				if(SetProperty<int>(value, "level")) { if(onLevelChanged != null) { onLevelChanged(this, value); } }
			}
		}

		public int count
		{
			get
			{
				return GetProperty<int>(0, "count");
			}
			set
			{
				// As with level, the new count is sent only when SetProperty returns true.
				if(SetProperty<int>(value, "count")) { if(onCountChanged != null) { onCountChanged(this, value); } }
			}
		}

		public event Action<UserCardRecord> onUnlocked;
		public event Action<UserCardRecord, int> onLevelChanged;
		public event Action<UserCardRecord, int> onCountChanged;
	}
}
