/*
 * Shows a plant manager card's icon in one image; a null card or a missing image leaves it
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
	public class TrimmerActiveIconView : MonoBehaviour
	{
		[SerializeField] protected Image _icon;

		public void SetData(PlantManagerData managerCard)
		{
			if (managerCard == null)
			{
				return;
			}

			if (_icon != null)
			{
				_icon.sprite = managerCard.Icon;
			}
		}
	}
}
