/*
 * Keeps one character's grow operation as named properties on a GSObject: the character name, one
 * plant per deck slot keyed by the slot's name, and a completed-ascensions total per character
 * keyed by that character's name plus a suffix. GetCharacter turns the stored name into data,
 * looking first in the QuestManager's acquired characters and then in the database.
 * UpdateCompletedAscensions adds to a total and then raises onCompletedAscensionsChanged.
 */
namespace QuestForBuds
{
    using SoltaVex.Core;
    using SoltaVex.GenericStore;
    using SoltaVex.Services.Mentor;
    using ElriNix;
    using System;
    using UnityEngine;

    /// <summary>
    /// The user game data for a given character GrowOp.
    /// </summary>
    /// <seealso cref="SoltaVex.GenericStore.GSObject"/>
    public class UserGrowOp : GSObject
    {
        #region Public Events

        /// <summary>
        /// Receives the character name and the new running total after it is stored, not the amount
        /// that was added.
        /// </summary>
        public event Action<string, float> onCompletedAscensionsChanged;

        #endregion

        #region Character Methods

        public void SetCharacter(string characterDataName)
        {
            SetProperty(characterDataName, "character");
        }

        public string GetCharacterDataName()
        {
            return GetProperty<string>(string.Empty, "character");
        }

        public CharacterData GetCharacter()
        {
            var characterDataName = GetCharacterDataName();
            // An unset or empty name returns null without any lookup.
            if (string.IsNullOrEmpty(characterDataName))
            {
                return null;
            }
            // Try to find the character data in the QuestManager
            var characterData = QuestManager.instance.acquiredCharacters.Find(x => x.characterName == characterDataName);
            if (characterData == null)
            {
                // If it hasn't been added to the QuestManager, retrieve it from the Database
                var dataCollection = CdDatabaseDataProvider.instance.Database["Characters"];
                // If the Characters collection is null, characterData stays null and null is
                // returned.
                if (dataCollection != null)
                {
                    characterData = dataCollection[characterDataName] as CharacterData;
                }
            }
            return characterData;
        }

        public void ClearCharacter()
        {
            RemoveProperty("character");
        }

        #endregion

        #region Plant Methods

        public void AddPlant(DeckSlot potType, PlantData plantData)
        {
            SetProperty(plantData, potType.ToString());
        }

        public PlantData PlantBySlot(DeckSlot potType)
        {
            // An empty slot yields a new PlantData from the factory instead of null.
            return GetProperty<PlantData>(() => new PlantData(), potType.ToString());
        }

        public void ClearPlantData()
        {
            // Removes the property for every DeckSlot value, so every plant set by AddPlant is
            // cleared, while the character and the ascension totals are kept.
            foreach (DeckSlot slot in Enum.GetValues(typeof(DeckSlot)))
            {
                RemoveProperty(slot.ToString());
            }
        }


        #endregion

        #region CompletedAscensions Method
        
        public float GetCompletedAscensions(string characterDataName)
        {
            if (string.IsNullOrEmpty(characterDataName))
            {
                return 0;
            }
            // For a name "Hero" the key is "HeroCompletedAscensions", the same key
            // UpdateCompletedAscensions writes.
            var propertyKey = characterDataName + "CompletedAscensions";
           return GetProperty<float>(0, propertyKey);
        }


        public void UpdateCompletedAscensions(string characterDataName, float amount)
        {
            if (string.IsNullOrEmpty(characterDataName))
            {
                return;
            }
            var propertyKey = characterDataName + "CompletedAscensions";
            var currentCompletedAscensions = GetProperty<float>(0, propertyKey);
            // A missing total counts as 0. With a stored 2 and an amount of 1.5, the new total is
            // 3.5.
            var newCompletedAscensions = currentCompletedAscensions + amount;
            SetProperty(newCompletedAscensions, propertyKey);

            if (onCompletedAscensionsChanged != null)
            {
                onCompletedAscensionsChanged(characterDataName, newCompletedAscensions);
            }
        }

        #endregion
    }
}
