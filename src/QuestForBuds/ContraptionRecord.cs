/*
 * Persisted record of one character's contraption usage, keyed by the character's name, which
 * stores the last usage time in GSObject properties and tells whether the contraption is still
 * cooling down.
 */
using System;
using ElriNix;
using SoltaVex.GenericStore;
using QuestForBuds;
using UnityEngine;

namespace QuestForBuds
{
	public class ContraptionRecord : GSObject
	{
		public ContraptionRecord(){}

		public ContraptionRecord( CharacterData character )
		{
			this.id = BuildId( character );
		}

        static public string BuildId (CharacterData character)
        {
            return character.characterName;
        }

		public string id
		{
			get
			{
				return GetProperty<string>("id");
			}
			set
			{
				SetProperty(value, "id");
			}
		}

		public DateTime lastUsageTime
		{
			get
			{
                // An unset time reads as DateTime.MinValue, so a never-used contraption is out of
                // cooldown.
                return GetProperty( new SerializableDateTime(DateTime.MinValue), "lastUsageTime").ToDateTime ();
			}
			set
			{
				SetProperty(new SerializableDateTime(value), "lastUsageTime");
			}
		}

        public DateTime NextContraptionAvailabilityTime (ContraptionData contraptionData) {
            return lastUsageTime.AddMinutes (contraptionData.frequencyOfUseInMinutes);
        }

        public bool IsInCooldown (ContraptionData contraptionData) {

            // Missing data counts as cooldown, and a frequency of zero or less never cools down.
            // Used at 10:00 with a 30-minute frequency, it stays in cooldown through 10:30 local
            // time.
            if (contraptionData == null)
                return true;
            
			if( contraptionData.frequencyOfUseInMinutes > 0 )
			{
                DateTime nextUsageTime = NextContraptionAvailabilityTime( contraptionData );
				if(DateTime.Now <= nextUsageTime)
					return true;
			}
            
            return false;
        }
	}
}
