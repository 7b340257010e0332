/*
 * Fires the OnTick event once per frame while ticking is active, using a coroutine owned by this
 * component; yield return null resumes the loop on the next frame. BeginTick starts it and EndTick
 * stops it, and Awake must run first because it creates the coroutine wrapper both use.
 */
using UnityEngine;
using ElriNix;
namespace QuestForBuds
{
	public class CdIdleCollectionManager : EtAutoSingletonComponent<CdIdleCollectionManager>
	{
		private EtCoroutine _tickCoroutine;
        private EtSafeAction _onTick = new EtSafeAction();
        public EtSafeAction OnTick{ get { return _onTick; } }

        private void Awake()
        {
            _tickCoroutine = new EtCoroutine(this);
        }

        //------------------------------------------------------------
        public void BeginTick()
		{
			_tickCoroutine.Start(TickAsync());
		}

        //------------------------------------------------------------
        private System.Collections.IEnumerator TickAsync()
        {
	        while (true)
            {
		        _onTick.Fire();
                yield return null;
            }
        }

        //------------------------------------------------------------
		public void EndTick()
		{
			_tickCoroutine.Stop();
		}
	}
}
