/*
 * Static helpers that build a plant from the data manager's template prefab and empty single
 * growth stages on one. BuildPlant returns null when the data manager is missing, not initialized
 * or has no template, and also when the instance lacks an AnimatedPlantView. DestroyStage does
 * nothing for a null object, a missing view or an unknown stage.
 */
using UnityEngine;

using ElriNix;
using SoltaVex.Core;

namespace QuestForBuds
{
    public class AnimatedPlantFactory : MonoBehaviour
    {
        public static GameObject BuildPlant(StrainData strainData, int plantLevel)
        {
            if (DataManager.instance == null)
            {
                return null;
            }

            if (!DataManager.instance.isInitialized)
            {
                return null;
            }

            if (DataManager.instance.plantTemplatePrefab == null)
            {
                return null;
            }

            // build the plant
            var plantGameObject = GameObject.Instantiate(DataManager.instance.plantTemplatePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            var animatedPlant = plantGameObject.GetComponent<AnimatedPlantView>();

            if (animatedPlant == null)
            {
                return null;
            }

            animatedPlant.Setup(strainData, plantLevel);
            return plantGameObject;
        }

        public static void DestroyStage(GameObject plantGameObject, int stage)
        {
            if (plantGameObject == null)
            {
                return;
            }

            var animatedPlant = plantGameObject.GetComponent<AnimatedPlantView>();

            if (animatedPlant == null)
            {
                return;
            }

            // Stages map to view calls: 1 empties the seed, 2 to 4 empty sprout indices 1 to 3, 5
            // to 10 pass the stage number unchanged, and any other value is ignored.
            switch (stage)
            {
                case 1: // seed
                    animatedPlant.EmptySeedStage();
                    break;
                case 2: // sprout 1
                case 3: // sprout 2
                case 4: // sprout 3
                    animatedPlant.EmptySproutStage(stage - 1);
                    break;
                case 5: // Plant 1
                case 6: // Grown up 1
                case 7: // Grow up 2
                case 8: // Grown up 3
                case 9: // Grown up 3 a
                case 10:// grown up 4
                    animatedPlant.EmptyGrownUpStage(stage);
                    break;

                default:
                    break;
            }
        }
    }
}
