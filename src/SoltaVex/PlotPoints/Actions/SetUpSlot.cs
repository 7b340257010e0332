/*
 * Passes the slot name, character name, character prefab and flip flag to the delegate's SetUpSlot
 * in preview; the inherited Perform makes the same call at run time without waiting.
 */
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;


namespace SoltaVex.PlotPoints.Actions
{
	[PlotPointListedAction]
	public class SetUpSlot : PlotPointAction
	{
	    [SerializeField, ContextSlot]
	    private string _slotName;

	    [SerializeField]
	    private string _characterName;

	    [SerializeField]
	    private GameObject _characterPrefab;

	    [SerializeField]
	    private bool _flip;

		public SetUpSlot()
		{}

	    public override void PreviewPerform(IPlotPointDelegate plotPoint)
	    {
	        plotPoint.SetUpSlot(_slotName, _characterName, _characterPrefab, _flip);
	    }
	}
}
