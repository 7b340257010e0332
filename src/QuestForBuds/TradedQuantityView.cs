/*
 * Shows one quantity prefixed with "*", so 5 reads "*5"; without a label nothing happens.
 */
using UnityEngine;
using TMPro;

namespace QuestForBuds
{
    public class TradedQuantityView : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI _qty;

		public void SetData(int qty)
		{
			if (_qty != null)
			{
				_qty.text = "*" + qty.ToString();
			}
		}
	}
}
