using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
	/// <summary>
	/// Inspector attribute for item fields. It sets which ItemType is created by default and
	/// whether the type popup is shown.
	/// </summary>
	public class ItemAttribute : SoltaVex.Core.ScriptableObjectInspectorAttribute
	{
		public ItemAttribute (ItemType pDefautItemType = ItemType.Currency, bool pShowPopup = true, bool pShowInitializationButton = false, bool pShowClearButton = false) : base (pShowInitializationButton, pShowClearButton, false) {
			DefaultItemType = pDefautItemType;
			ShowPopup = pShowPopup;
		}

		/// <summary>
		/// When instantiate by default, which type he will instantiate
		/// </summary>
		/// <value>The default type of the item.</value>
		public ItemType DefaultItemType { get; private set; }

		/// <summary>  
		/// When true, show the item button popup (not available yet)
		/// </summary>
		/// <value><c>true</c> if show the button popup, <c>false</c> otherwise.</value>
		public bool ShowPopup { get; private set; }
	}
}
