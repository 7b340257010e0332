/*
 * Fills one plant row with its strain card's icon and its name, skipping any widget that is
 * unassigned or whose source is null; null plant data leaves the row untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuestForBuds
{
	public class AffectedPlantItemView: MonoBehaviour 
	{
		[SerializeField] protected Image _plantIcon;
		[SerializeField] protected TextMeshProUGUI _plantName;

		public void SetData(PlantData plantData)
		{
			if (plantData == null)
			{
				return;
			}

			if (_plantIcon != null && plantData.strainCardData != null)
			{
				_plantIcon.sprite = plantData.strainCardData.Icon;
			}

			if (_plantName != null)
			{
				_plantName.text = plantData.strainCardName;
			}
		}
	}
}
