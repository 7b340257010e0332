using UnityEngine;
using System.Collections;
using SoltaVex.PlotPoints.Attributes;


namespace SoltaVex.PlotPoints.Actions
{
	/// <summary>
	/// Plays an animation state, uses the animator on the root of the animation.
	/// </summary>
	[PlotPointListedAction]
	public class PlayAnimationState : PlotPointAction
	{
	    /// <summary>
	    /// How many animation lengths Perform waits before the next action runs. Zero plays without
	    /// waiting.
	    /// </summary>
	    [SerializeField]
	    private int _waitLoops;

	    [SerializeField, ContextAnimation]
	    private PlotPointAnimation _animation;


		public PlayAnimationState()
		{}
	    public int waitLoops { get { return _waitLoops; } }

	    /// <summary>Waits for Animator.Play with the provided parameters.</summary>
	    public override IEnumerator Perform(IPlotPointDelegate plotPoint)
	    {
	        // The playback and the waiting both happen in Perform, so an editor preview does not
	        // play this animation.
	        return _animation.WaitForAnimation(plotPoint, _waitLoops);
	    }

	    public override void PreviewPerform(IPlotPointDelegate plotPoint)
	    {}
	}
}
