/*
 * Asset holding a serialized list of plot point actions, exposed only as an IEnumerable through
 * the actions property.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SoltaVex.PlotPoints.Actions;


namespace SoltaVex.PlotPoints
{
	[CreateAssetMenu]
	public class PlotPointActionsData : ScriptableObject
	{
        [SerializeField]
	    private List<PlotPointAction> _actions;

	    public IEnumerable<PlotPointAction> actions { get { return _actions.AsEnumerable(); } }

		public PlotPointActionsData()
		{}
	}
}
