/*
 * Hands the chosen template GameObject to the delegate's SetTemplate in preview, and also at run
 * time through the inherited Perform.
 */
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions
{
	public class SetTemplate : PlotPointAction
	{
		[SerializeField, PlotPointTemplateSelection]
	    private GameObject _template;

		public SetTemplate()
		{}

	    public override void PreviewPerform(IPlotPointDelegate plotPoint)
	    {
	        plotPoint.SetTemplate(_template);
	    }
	}
}
