/*
 * Car card view with a shop layout: SetShopDisplay forces the found state on, hides the
 * to-be-found and locked states, and hides the level and progression widgets, each only if it is
 * assigned.
 */
using UnityEngine;
using ElriNix;
using TMPro;
using UnityEngine.UI;

namespace QuestForBuds
{
	public class CarCardView : UpgradableCardView
	{
		public CarCardView() : base() {}

		#region Public Methods

		public void SetShopDisplay()
		{
			if(_foundGO != null)
			{
				_foundGO.SetActive(true);
			}

			if(_toBeFoundGO != null)
			{
				_toBeFoundGO.SetActive(false);
			}

			if(_lockedGO != null)
			{
				_lockedGO.SetActive(false);
			}

			if(_levelLabel != null)
			{
				_levelLabel.gameObject.SetActive(false);
			}

			if(_progressionImage != null)
			{
				_progressionImage.gameObject.SetActive(false);
			}

			if(_progressionLabel != null)
			{
				_progressionLabel.gameObject.SetActive(false);
			}
		}

		#endregion
	}
}
