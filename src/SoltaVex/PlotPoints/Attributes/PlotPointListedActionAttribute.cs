/*
 * Marks action classes, with an optional menu path such as "Overlay Actions/PlayPlotPoint"; menu
 * is null when omitted.
 */
using System;

namespace SoltaVex.PlotPoints.Attributes
{
	public class PlotPointListedActionAttribute : Attribute
	{
		public PlotPointListedActionAttribute(string menu = null)
		{
		    this.menu = menu;
		}

        public string menu { get; private set; }
	}
}
