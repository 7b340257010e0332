/*
 * Serializable description of an animator state to play on the object that a
 * PlotPointObjectReference resolves to. The Animator is looked up once through the delegate and
 * cached. Play starts the state, Skip jumps to its end, and WaitForAnimation plays it and then
 * waits a fixed time per loop.
 */
using UnityEngine;

using System.Collections;

using SoltaVex.PlotPoints.Attributes;


namespace SoltaVex.PlotPoints.Actions
{
	[System.Serializable]
	public class PlotPointAnimation
	{
	    [SerializeField]
	    private PlotPointObjectReference _root;

	    [SerializeField]
	    private string _animationState;

	    [SerializeField]
	    private float _animationLength;

	    [SerializeField]
	    private bool _isLooping;

	    /// <summary>
	    /// Not serialized; the first lookup is reused by all later calls, whatever delegate they
	    /// pass.
	    /// </summary>
	    private Animator _animatorCache;


		public PlotPointAnimation()
		{}
	    public PlotPointAnimation(PlotPointObjectReference root, string animation)
	    {
	        _root = root;
	        _animationState = animation;
	    }

	    public PlotPointObjectReference root { get { return _root; } }
	    public string animationState { get { return _animationState; } }
	    public float animationLength { get { return _animationLength; } }
	    public bool isLooping { get { return _isLooping; } }

	    private Animator GetAnimator(IPlotPointDelegate del)
	    {
	        if (_animatorCache == null)
	        {
	            _animatorCache = _root.Resolve(del).GetComponent<Animator>();
	        }

	        return _animatorCache;
	    }

	    public void Play(IPlotPointDelegate del)
	    {
	        GetAnimator(del).Play(_animationState);
	    }

	    public void Skip(IPlotPointDelegate del)
	    {
	        // Layer -1 plays the first state found with that name, and normalized time 1 starts it
	        // at its end.
	        GetAnimator(del).Play(_animationState, -1, 1f);
	    }

	    public IEnumerator WaitForAnimation(IPlotPointDelegate del, int waitLoops)
	    {
	        Play(del);

	        // Waits _animationLength seconds per loop, e.g. 1.5 with 2 loops gives 3 seconds; zero
	        // or fewer loops return right after Play.
	        while (waitLoops > 0)
	        {
	            yield return new WaitForSeconds(_animationLength);
	            --waitLoops;
	        }
	    }
	}
}
