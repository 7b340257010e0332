/*
 * Activates exactly one stage by progress and deactivates the rest: with 4 stages, progress 0.6
 * gives index 2, and 1.0 clamps to stage 3.
 */
using UnityEngine;

namespace ElriNix
{
	public class EtGameObjectActivationTween : EtTweenBase
	{
		[SerializeField]
		private GameObject[] _stages;

		public override void UpdateAnimation( float pProgression )
		{
			int numStages = _stages.Length;
			int index = Mathf.Min( numStages - 1, (int)(pProgression * numStages ));

			for( int stageIndex = 0; stageIndex < _stages.Length; stageIndex++ )
			{
				_stages[stageIndex].SetActive( stageIndex == index );
			}
		}
	}
}
