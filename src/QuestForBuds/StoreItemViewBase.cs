/*
 * Provides the shared button, labels and reward for store tiles. On Awake it wires the button to
 * play a tap sound and then call the subclass's ShowDetailedView, so an overriding Awake must call
 * base.
 */
using ElriNix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
	public abstract class StoreItemViewBase : MonoBehaviour
	{
		[SerializeField] protected Button _detailedViewButton;
		[SerializeField] protected TextMeshProUGUI _nameLabel;
		[SerializeField] protected TextMeshProUGUI _costLabel;
		[SerializeField] protected BaseItem _reward;

		public abstract void Refresh();
		protected abstract void ShowDetailedView();

		protected virtual void Awake()
		{
			if (_detailedViewButton != null)
			{
				_detailedViewButton.onClick.AddListener(() =>
				{
					AudioManager.instance.PlaySound("ButtonTapped");
					ShowDetailedView();
				});
			}
		}
	}
}
