/*
 * Abstract reference that Resolve turns into a GameObject through the delegate and that Clone
 * copies.
 */
using UnityEngine;

namespace SoltaVex.PlotPoints
{
public abstract class PlotPointObjectReference : ScriptableObject
	{
		public abstract PlotPointObjectReference Clone();

		public abstract GameObject Resolve(IPlotPointDelegate del);
	}
}
