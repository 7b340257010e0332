/*
 * A group action that holds one NavigationButtonDisplayModifier per navigation screen and exposes
 * them to the sequence as its sub-actions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SoltaVex.PlotPoints.Attributes;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Navigation bar/Nav. Button Display Modifier Set")]
    public class NavigationButtonDisplayModifierSet : PlotPointGroupAction
    {
        [SerializeField]
        private List<NavigationButtonDisplayModifier> _navButtonDisplayModifiers = new List<NavigationButtonDisplayModifier>();

        /// <summary>
        /// Casts each stored modifier to the base action type on every read, so the list stays the
        /// only store.
        /// </summary>
        public override IEnumerable<PlotPointAction> subActions { get { return _navButtonDisplayModifiers.Cast<PlotPointAction>(); } }

        /// <summary>
        /// Adds six children in the order Store, Cars, Strains, Hydros, Settings, Trimmers. Each
        /// child is created against the owning sequence data and starts visible. The list is not
        /// cleared first, so a list that already has entries gets another six.
        /// </summary>
        protected override void InitializeSubActions(PlotPointSequenceData owningData)
        {
            ScreenID[] screens = { ScreenID.Store, ScreenID.Cars, ScreenID.Strains, ScreenID.Hydros, ScreenID.Settings, ScreenID.Trimmers };
            foreach (ScreenID screen in screens)
            {
                NavigationButtonDisplayModifier child = PlotPointAction.Create(typeof(NavigationButtonDisplayModifier), owningData) as NavigationButtonDisplayModifier;
                child._screen = screen;
                child._visibility = true;
                _navButtonDisplayModifiers.Add(child);
            }
        }

        /// <summary>
        /// Empty override; the base OnDestroy is not called.
        /// </summary>
        protected override void OnDestroy()
        {
        }
    }
}
