/*
 * Shows a before and after quantity in two labels, each prefixed with "*", so SetData(3, 7) writes
 * "*3" and "*7"; a missing label is skipped.
 */
using UnityEngine;
using TMPro;

namespace QuestForBuds
{
	public class QuantityEvolutionView : MonoBehaviour
	{
		[SerializeField]
		protected TextMeshProUGUI _initialQty;
		[SerializeField]
		protected TextMeshProUGUI _finalQty;

		public void SetData(int initialQty, int finalQty)
		{
			if (_initialQty != null)
			{
				_initialQty.text = "*" + initialQty.ToString();
			}
			if (_finalQty != null)
			{
				_finalQty.text = "*" + finalQty.ToString();
			}
		}
	}
}
