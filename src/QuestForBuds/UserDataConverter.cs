/*
 * Maps a saved client version string to the version its data should be upgraded to and the updater
 * delegate that performs that step. The table is built lazily on the first GetConverter call, and
 * several old versions share one target entry. The two updaters change UserData in place: one
 * clears the stored data and flags the save as reset, the other moves plant data from the
 * deprecated deck slots to the new slot enum and resets invested cash, the character, quest
 * rewards and the promo end time.
 */
using System.Collections.Generic;
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
    public class UserDataConverter : Singleton<UserDataConverter>
    {
        private bool _initialized;
        private Dictionary<string, KeyValuePair<string, PerformConvertion>> _convertersByVersion = new Dictionary<string, KeyValuePair<string, PerformConvertion>>();

        public delegate void PerformConvertion(UserData userData);

        public UserDataConverter()
        {
        }

        private void Initialize()
        {
            // The guard matters because Dictionary.Add throws on a duplicate key if the table were
            // filled twice.
            if (_initialized) return;
            KeyValuePair<string, PerformConvertion> target_050 = new KeyValuePair<string, PerformConvertion>("0.5.0", UserDataUpdater_for_050);
            _convertersByVersion.Add("0.2.11", target_050);
            _convertersByVersion.Add("0.3", target_050);
            _convertersByVersion.Add("0.3.1", target_050);
            _convertersByVersion.Add("0.3.2", target_050);
            _convertersByVersion.Add("0.3.3", target_050);
            _convertersByVersion.Add("0.4.0", target_050);

            KeyValuePair<string, PerformConvertion> target_060 = new KeyValuePair<string, PerformConvertion>("0.6.0", UserDataUpdater_for_060);
            _convertersByVersion.Add("0.5.0", target_060);
            _convertersByVersion.Add("0.5.1", target_060);
            _convertersByVersion.Add("0.5.2", target_060);
            _convertersByVersion.Add("0.5.3", target_060);
            _convertersByVersion.Add("0.5.5", target_060);
            _convertersByVersion.Add("0.5.6", target_060);
            _initialized = true;
        }

        /// <summary>
        /// Example: "0.3" returns "0.5.0" with the 050 updater, and "0.5.6" returns "0.6.0" with
        /// the 060 updater; matching is exact, so an unlisted string such as "0.6.0" returns an
        /// empty target and a null converter.
        /// </summary>
        public string GetConverter(string original, out PerformConvertion converter)
        {
            if (!_initialized)
                Initialize();

            converter = null;
            string target = string.Empty;
            if (string.IsNullOrEmpty(original))
                return target;
            KeyValuePair<string, PerformConvertion> converterData;
            if (_convertersByVersion.TryGetValue(original, out converterData))
            {
                target = converterData.Key;
                converter = converterData.Value;
            }
            return target;
        }

        private void UserDataUpdater_for_050(UserData userData)
        {
            Debug.Log("Apply UserDataUpdater_for_050 converter to user data " + userData.clientVersion);
            userData.data.Clear();
            userData.newInstall = false;
            userData.userDataReset = true;
        }

        private void UserDataUpdater_for_060(UserData userData)
        {
            Debug.Log("Apply UserDataUpdater_for_060 converter to user data " + userData.clientVersion);
            List<KeyValuePair<DeckSlot, PlantData>> newStrains = new List<KeyValuePair<DeckSlot, PlantData>>();
            // All plant data is read before any property is removed; each deprecated slot's data
            // is stored under that slot member's name.
            foreach (DeckSlot_DEPRECATED deckSlot in System.Enum.GetValues(typeof(DeckSlot_DEPRECATED)))
            {
                PlantData plantData = userData.GetProperty<PlantData>(() => new PlantData(), deckSlot.ToString());
                if (null != plantData)
                {
                    // The slot is carried over by its integer value, so a deprecated member with
                    // value 2 becomes the DeckSlot member with value 2.
                    int enumID = (int)deckSlot;
                    DeckSlot newSlotId = (DeckSlot)enumID;
                    newStrains.Add(new KeyValuePair<DeckSlot, PlantData>(newSlotId, plantData));
                }
            }
            // remove all deprecated slot data
            foreach (DeckSlot_DEPRECATED deckSlot in System.Enum.GetValues(typeof(DeckSlot_DEPRECATED)))
            {
                userData.RemoveProperty(deckSlot.ToString());
            }
            // replace with new slot ids
            foreach (KeyValuePair<DeckSlot, PlantData> pair in newStrains)
            {
                // Plants are added only after every deprecated key has been removed.
                userData.AddPlant(pair.Key, pair.Value);
            }

            // zero out invested cash
            userData.wallet.SetAmount(CurrencyType.InvestedCash, 0);

            // reset the robot since everything gets wiped out now
            userData.growop.ClearCharacter();
            userData.growop.SetCharacter("Floyd"); // default to Floyd

            // The ascension level held as a currency amount is recorded as completed ascensions
            // for the newly set default character.
            float ascensionLevel = userData.GetCurrencyAmount(CurrencyType.AscensionLevel);
            userData.growop.UpdateCompletedAscensions("Floyd", ascensionLevel);

            userData.questRewardsAvailable = true;
            userData.currentQuestRewardIndex = 0;

            userData.promoPeriodEndTime = System.DateTime.MinValue;
        }
    }

}
