/*
 * Previews a plant in both edit mode and play mode: on the first update that has strain data and a
 * data manager, it loads data if needed, builds the plant at the set level and parents it here.
 */
using UnityEngine;

using ElriNix;
using SoltaVex.Core;

namespace QuestForBuds
{
    [ExecuteInEditMode]
    public class AnimatedPlantEditorBuilder : MonoBehaviour
    {
        [SerializeField]
        protected StrainData _strainData;
        [SerializeField]
        private bool _isPlantAttached = false;
        [SerializeField]
        protected int _strainLevel = 1;

		private void Update()
		{
            if (_strainData == null)
            {
                return;
            }

            if (DataManager.instance == null)
            {
                return;
            }

            if (!DataManager.instance.isInitialized)
            {
                DataManager.instance.LoadDataAndServices();
            }

            // The flag is serialized, so once set no second plant is built; clearing it in the
            // inspector builds another one next to the first.
            if (!_isPlantAttached)
            {
                // build the plant
                var plantGameObject = AnimatedPlantFactory.BuildPlant(_strainData, _strainLevel);
                if (plantGameObject != null)
                {
                    plantGameObject.transform.SetParent(this.gameObject.transform, false);
                }
                // Set even when the build returned null, so a failed build is not retried every
                // frame.
                _isPlantAttached = true;
            }
		}
	}
}
