using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
	[CreateAssetMenu(menuName = "Data/Item/Crate")]
	public class CrateItem : BaseItem {

		[SerializeField]
		private CdCrateData _crate;
		[SerializeField]
		private bool _isPurchased;

		public CdCrateData crate { get { return _crate; } }

		public override ItemType ItemType { get {return ItemType.Crate; } }

		/// <summary>
		/// A missing crate shows as "NULL" here. The Sprite getter has no such guard.
		/// </summary>
		public override string Name { get { return _crate == null ? "NULL" : _crate.name.ToString(); } }

		public override Sprite Sprite { get { return _crate.Icon; } }

		/// <summary>
		/// Crate opening is delegated to CrateManager, and the crate is flagged as not earned. The
		/// returned count is only reported; it does not change how many crates are opened.
		/// </summary>
		public override int GiveToPlayer (string itemSource = null, string itemSubSource = null, string itemName = null) {
			int nbr = ComputeAmountGivenToPlayer();

			CrateManager.instance.StartOpenCrate(_crate, itemSource, false, _isPurchased);
			return nbr;
		}
	}
}
