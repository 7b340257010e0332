using UnityEngine;
using SoltaVex.Services.Mentor;

namespace QuestForBuds
{
    /// <summary>
    /// Copies of one card. Random card packs create these with the number of copies drawn.
    /// </summary>
    public class CardItem : BaseItem
    {
        #region Fields

        [SerializeField]
        private CardData _card;

        #endregion

        #region Accessors

        public CardData Card
        {
            get { return _card; }
            set { _card = value; }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Card; }
        }

        public override string Name
        {
            get { return _card == null ? "NULL" : _card.name; }
        }

        public override Sprite Sprite
        {
            get { return _card.Icon; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the copies to the player's cards; a card the player did not have yet is unlocked
        /// too, which tells the card inventory's new-card listeners.
        /// </summary>
        public override int GiveToPlayer(string itemSource = null, string itemSubSource = null, string itemName = null)
        {
            int amountToGive = ComputeAmountGivenToPlayer();

            MentorInfo mentorInfo = new MentorInfo();
            mentorInfo.currencyName = "cards";
            mentorInfo.amount = amountToGive;
            mentorInfo.source = itemSource;
            mentorInfo.subSource = itemSubSource;
            mentorInfo.itemType = EnumHelper.GetCardTypeFromCardData(_card).ToString();
            mentorInfo.itemName = _card.name;
            mentorInfo.itemAmount = amountToGive;

            CardInventory ownedCards = CdGameManager.Instance.userData.ownedCards;
            ownedCards.AddCardCount(_card.name, amountToGive, mentorInfo);
            if (!ownedCards.GetData(_card.name).isUnlocked)
            {
                ownedCards.FirstTimeUnlock(_card.name);
            }
            return amountToGive;
        }

        #endregion
    }
}
