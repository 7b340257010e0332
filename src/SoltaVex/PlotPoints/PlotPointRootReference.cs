/*
 * Field-less reference that resolves to the delegate's template root.
 */
using UnityEngine;

namespace SoltaVex.PlotPoints
{
	public class PlotPointRootReference : PlotPointObjectReference
	{
		public PlotPointRootReference()
		{}

		public static PlotPointRootReference Create()
		{
			return ScriptableObject.CreateInstance<PlotPointRootReference>();
		}

		public override GameObject Resolve(IPlotPointDelegate del)
		{
			return del.LookupTemplateRoot();
		}

		public override PlotPointObjectReference Clone()
		{
			return Create();
		}

		public override bool Equals(object o)
		{
			// With no state, any two root references are equal; the hash comes from the type, so
			// it is the same for all of them.
			return o as PlotPointRootReference != null;
		}

		public override int GetHashCode()
		{
			return typeof(PlotPointRootReference).GetHashCode();
		}

        public override string ToString()
        {
            // Format with no arguments returns the text unchanged.
            return string.Format("Template");
        }
	}
}
