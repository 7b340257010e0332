/*
 * Keeps a card tile's level, collection count and progress bar in step with the player's record
 * for that card. SetData drops the handler from the previous record before the base class swaps in
 * the new one, then subscribes only while the component is active. OnEnable and OnDisable add and
 * remove the same handler, so a hidden tile stops receiving level changes. Every change path ends
 * in UpdateData, which looks up how many copies the current level needs from the progression table
 * for the card's type and rarity.
 */
using System;
using ElriNix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace QuestForBuds
{
	public class PlayerCardView : CardView
	{
		[Header("Player Card Settings")]
		[SerializeField]
		protected TextMeshProUGUI _levelLabel = null;

		[SerializeField]
		protected TextMeshProUGUI _progressionLabel = null;

		[SerializeField]
		protected Image _progressionImage = null;

		public override void SetData(CardData pCardData, UserCardRecord pCardLevelData)
		{
			// Must run before base.SetData, because afterwards CardLevelData points at the new
			// record and the old record would keep calling this view.
			RemoveSubscriptions();
			base.SetData(pCardData, pCardLevelData);
			if (isActiveAndEnabled)
			{
				AddSubscriptions();
			}
			UpdateData();
		}

		void HandleCardLevelChanged(UserCardRecord levelData, int level)
		{
			UpdateData();
		}

		protected virtual void OnEnable()
		{
			AddSubscriptions();
			UpdateData();
		}

		protected virtual void OnDisable()
		{
			RemoveSubscriptions();
		}

		protected virtual void OnDestroy() 
		{
			RemoveSubscriptions();
		}

		protected virtual void AddSubscriptions() 
		{
			// A record set while disabled is subscribed on the next enable.
			if (CardLevelData == null)
			{
				return;
			}

			try
			{
				CardLevelData.onLevelChanged += HandleCardLevelChanged;
			}
			catch (Exception e)
			{
				Debug.LogError("PlayerCardView.AddSubscriptions throw an exception: " + e.ToString());
			}
		}

		protected virtual void RemoveSubscriptions() 
		{
			if (CardLevelData == null)
			{
				return;
			}

			try
			{
				CardLevelData.onLevelChanged -= HandleCardLevelChanged;
			}
			catch (Exception e)
			{
				Debug.LogError("PlayerCardView.RemoveSubscriptions throw an exception: " + e.ToString());
			}
		}

		public bool IsDataSet()
		{
			if (CardData == null)
			{
				return false;
			}

			if (CardLevelData == null) 
			{
				return false;
			}

			return true;
		}
		
		public void UpdateData ()
		{
			if (CardData == null)
			{
				return;
			}

			if (CardLevelData == null) 
			{
				return;
			}

			// -1 means the requirement is unknown. It is used when the type, the progression table
			// or the level stats are missing, and it leads to an empty bar and a '?' label below.
			int qtyNeeded = -1;
			CardType? type = CardManager.CardTypeFromCard(CardData);
			if (type != null)
			{
				CdRaretyCardUpgradeData rarityData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression((CardType)type);
				if (rarityData != null)
				{
					CdCardUpgradeStatData stat = rarityData.GetStats(CardData.Rarety, CardLevelData.level);
					if (stat != null)
					{
						qtyNeeded = stat.NbCards;
					}
				}
			}

			if (_levelLabel != null && CardLevelData != null) 
			{
				// A locked card still at level 0 is displayed as level 1.
				if(!CardLevelData.isUnlocked && CardLevelData.level == 0)
				{
					_levelLabel.text = "1";
				}
				else
				{
					_levelLabel.text = CardLevelData.level.ToString();
				}

			}

			if (_progressionImage != null) 
			{
				try
				{
					if (qtyNeeded > 0)
					{
						// With 3 copies owned and 10 needed, the bar is filled to 0.3 and the
						// label below reads 3/10.
						_progressionImage.fillAmount = (float)CardLevelData.count / (float)qtyNeeded;
					}
					else
					{
						_progressionImage.fillAmount = 0f;
					}
				}
				catch (Exception e) 
				{
					Debug.LogError("PlayerCardView.UpdateData throw an exception: " + e.ToString());
				}
			}

			if (_progressionLabel != null) 
			{
				if (qtyNeeded > 0)
				{
					_progressionLabel.text = string.Format("{0}/{1}", CardLevelData.count, qtyNeeded);
				}
				else
				{
					_progressionLabel.text = string.Format("{0}/?", CardLevelData.count);
				}
			}
		}
	}
}
