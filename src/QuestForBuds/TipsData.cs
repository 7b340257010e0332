/*
 * Serves inspector-edited tip strings at random, never the same tip twice in a row.
 */
using UnityEngine;

namespace QuestForBuds
{
    [CreateAssetMenu( menuName = "Quest For Buds/Tips Data")]
    public class TipsData : ScriptableObject
    {
        [SerializeField]
        private string[] _tipsText;

        public string[] Tips
        {
            get
            {
                return _tipsText;
            }
        }

        public string GetRandomTip()
        {
            if ( _tipsText.Length == 0 )
            {
                return string.Empty;
            }
            else if ( _tipsText.Length == 1 )
            {
                return _tipsText[ 0 ];
            }
            int prevIndex = _lastIndex;

            // Rerolls until the index differs from the previous pick. The -1 start lets the first
            // call take any index, and the one-tip case returns early because this loop could
            // never end with a single tip.
            do
            {
                _lastIndex = Random.Range( 0, _tipsText.Length );
            } while ( _lastIndex == prevIndex );

            return _tipsText[ _lastIndex ];
        }

        private int _lastIndex = -1;
    }
}
