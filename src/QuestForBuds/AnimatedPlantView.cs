/*
 * Builds a growing plant out of prefabs in three kinds of container: one seed container, an array
 * of sprout containers and an array of full-size plant containers. Setup initializes an
 * AnimatedPlantModel for the level, fills the seed and sprout containers, instantiates the
 * full-size models for stages 5 and 10, and then fills their part slots. The last full-size
 * container holds the bud slots that are recorded and later hidden, shown per stage or revealed
 * one by one on a TimeService trigger. Buds are matched to the model's key sets through
 * AnimatedPlantModel.BuildKey.
 */
using System;
using System.Collections.Generic;
using ElriNix;
using SoltaVex.Services.Time;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649     //Never assigned to, and will alway have it's default value

namespace QuestForBuds
{
    public class AnimatedPlantView : MonoBehaviour
    {
        [Header("Containers")]
        [SerializeField]
        protected Transform _seedContainer;

        [SerializeField]
        protected Transform[] _sproutsContainer;

        /// <summary>
        /// Indexed by grown-up stage minus 5, so stage 5 is index 0 and stage 10 is index 5. The
        /// last entry holds the model whose buds are tracked and toggled.
        /// </summary>
        [SerializeField]
        protected Transform[] _fullSizePlantsContainer;

        /// <summary>
        /// Supplies the bud key sets: GetAllLevelBuds for a level and GetBudsDiff for a stage.
        /// </summary>
        protected AnimatedPlantModel _plantModel = new AnimatedPlantModel();
        private StrainData _strainData;
        /// <summary>
        /// Bud slots of the last full-size container whose key is in the set for the level passed
        /// to Setup. SetupGrownUpStagesParts rebuilds this list.
        /// </summary>
        private List<Transform> _levelBasedBudsLocations = new List<Transform>();
        /// <summary>
        /// Every bud slot of the last full-size container, whatever the level. Both lists hold the
        /// slot transforms (the parents of the bud views), not the bud views themselves.
        /// </summary>
        private List<Transform> _allBudsLocations = new List<Transform>();
        
        /// <summary>
        /// Created on the first StartBudContinuousAnimation and amended on later calls, so one
        /// trigger is reused.
        /// </summary>
        private Timer _spawnTimer;
        /// <summary>
        /// Queue of bud keys still to be revealed; BudSpawnCallback takes them from the front.
        /// </summary>
        private List<string> _budsSpawnList;

        /// <summary>
        /// A null strain leaves the view untouched. The order matters. The model must be
        /// initialized before SetupGrownUpStagesParts asks it for level buds. The stage 5 and 10
        /// models must already sit in their containers when that call looks for their part slots.
        /// </summary>
        public void Setup(StrainData strainData, int plantLevel)
        {
            if (strainData == null)
                return;
            
            _strainData = strainData;
            
            // Animated plant model.
            _plantModel.Initialize(_strainData, plantLevel);
            
            // Seed.
            SetupSeedStage();
            
            // Sprouts.
            SetupSproutStages();
            
            // Grow up animated plant parts.
            SetupGrownUpStageModel(5);
            // Stage 10 maps to index 5, so _fullSizePlantsContainer needs at least six entries
            // here or the index throws.
            SetupGrownUpStageModel(10);
            
            // Full grown plant parts.
            SetupGrownUpStagesParts(plantLevel);
        }
        
        /// <summary>
        /// Returns the field itself, so callers see it cleared and refilled by a later
        /// SetupGrownUpStagesParts.
        /// </summary>
        public List<Transform> GetLevelBasedBudsLocations()
        {
            return _levelBasedBudsLocations;
        }

        public List<Transform> GetAllBudsLocations()
        {
            return _allBudsLocations;
        }

        /// <summary>
        /// Creates the seed prefab.
        /// </summary>
        public void SetupSeedStage()
        {
            if (_seedContainer == null)
                return;

            // Created at the origin and parented with worldPositionStays false, so it ends up at
            // the container's local origin.
            GameObject seedPrefab = GameObject.Instantiate(Singleton<DataManager>.instance.seedStagePrefab, Vector3.zero, Quaternion.identity);
            seedPrefab.transform.SetParent(_seedContainer, false);
            
            // Low quality? Remove extra layer.
            if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.LOW)
            {
                RemoveGlowEffect(seedPrefab);
            }
        }
        
        /// <summary>
        /// Destroy the object stored on the seed container.
        /// </summary>
        public void EmptySeedStage()
        {
            EmptyContainer(_seedContainer);
        }
        
        /// <summary>
        /// Destroy the object stored on the sprout container.
        /// </summary>
        public void EmptySproutStage(int stage)
        {
            if (_sproutsContainer == null)
                return;
            
            // Sprouts count from 1 (plant stages 2 to 4, see AnimatedPlantFactory.DestroyStage):
            // sprout 1 is index 0.
            EmptyContainer(_sproutsContainer[stage - 1]);
        }
        
        /// <summary>
        /// Destroy object stored on the grown up container.
        /// </summary>
        public void EmptyGrownUpStage(int stage)
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            Transform container = _fullSizePlantsContainer[stage - 5];
            
            EmptyContainer(container);
        }
        
        /// <summary>
        /// Destroy object stored on a given container.
        /// </summary>
        private void EmptyContainer(Transform container)
        {
            if (container == null)
                return;
            
            // Destroy takes effect at the end of the frame, so childCount and the child indices
            // stay stable while this loop runs.
            for(int i = 0; i < container.childCount; ++i)
            {
                Transform child = container.GetChild(i);
                GameObject.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Create sprout objects.
        /// </summary>
        public void SetupSproutStages()
        {
            if (_sproutsContainer == null)
                return;
            
            GameObject sproutPlantPartPrefab = null;
            // Sprouts count from 1, as SetupSproutStage and EmptySproutStage do (index stage - 1),
            // so container i gets the sprout i + 1 prefab.
            int stage = 1;
            // A stage with no prefab leaves its container empty, but the stage counter still
            // advances, so later containers keep their own stage.
            for(int i = 0; i < _sproutsContainer.Length; ++i)
            {
                sproutPlantPartPrefab = Singleton<DataManager>.instance.GetSproutPrefab(_strainData.Strain, stage);

                if (sproutPlantPartPrefab != null)
                {
                    GameObject sproutPrefab = GameObject.Instantiate(sproutPlantPartPrefab, Vector3.zero, Quaternion.identity);
                    sproutPrefab.transform.SetParent(_sproutsContainer[i], false);
                    
                    // Low quality? Remove extra layer.
                    if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.LOW)
                    {
                        RemoveGlowEffect(sproutPrefab);
                    }
                }

                ++stage;
            }
        }
        
        private void RemoveGlowEffect(GameObject gameObject)
        {
            // GetComponentsInChildren also returns a GlowUI on the object itself, in which case
            // the whole instance is destroyed. Only active objects are searched.
            GlowUI[] glowEffect = gameObject.GetComponentsInChildren<GlowUI>();

            if (glowEffect != null)
            {
                foreach (GlowUI glowObject in glowEffect)
                {
                    GameObject.Destroy(glowObject.gameObject);
                }
            }
        }
        
        /// <summary>
        /// Create a sprout stage object.
        /// </summary>
        public void SetupSproutStage(int stage)
        {
            if (_sproutsContainer == null)
                return;
            
            // Throws if stage - 1 is outside the array.
            Transform container = _sproutsContainer[stage - 1];
            if (container == null)
                return;
            
            // Unlike SetupSproutStages, this keeps glow layers whatever the rendering quality.
            GameObject sproutPlantPartPrefab = Singleton<DataManager>.instance.GetSproutPrefab(_strainData.Strain, stage);
            if (sproutPlantPartPrefab != null)
            {
                GameObject sproutPrefab = GameObject.Instantiate(sproutPlantPartPrefab, Vector3.zero, Quaternion.identity);
                sproutPrefab.transform.SetParent(container, false);
            }
        }

        /// <summary>
        /// Create all full size grown up plant parts.
        /// </summary>
        public void SetupGrownUpStages()
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            GameObject plantPartPrefab = null;
            // Full-size stages follow the sprouts: with three sprout containers the first
            // full-size stage is 3 + 2 = 5, which matches the stage - 5 indexing used elsewhere.
            // _sproutsContainer must be assigned here, because its length is read.
            int stage = _sproutsContainer.Length + 2;
            for(int i = 0; i < _fullSizePlantsContainer.Length; ++i)
            {
                plantPartPrefab = Singleton<DataManager>.instance.GetPlantFullSizePrefab(_strainData.Strain, _strainData.Rarety, stage);

                if (plantPartPrefab != null)
                {
                    GameObject plantPartPrefabObj = GameObject.Instantiate(plantPartPrefab, Vector3.zero, Quaternion.identity);
                    plantPartPrefabObj.transform.SetParent(_fullSizePlantsContainer[i], false);
                }

                ++stage;
            }
        }

        /// <summary>
        /// Create one stage grown up plant part.
        /// </summary>
        public void SetupGrownUpStageModel(int stage)
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            // Stage 5 is index 0, and stages below 5 give a negative index and throw.
            Transform container = _fullSizePlantsContainer[stage - 5];
            if (container == null)
                return;
            
            GameObject plantPartPrefab = Singleton<DataManager>.instance.GetPlantFullSizePrefab(_strainData.Strain, _strainData.Rarety, stage);
            if (plantPartPrefab != null)
            {
                GameObject prefabInstance = GameObject.Instantiate(plantPartPrefab, Vector3.zero, Quaternion.identity);
                prefabInstance.transform.SetParent(container, false);
            }
        }
        
        /// <summary>
        /// Create the plant parts of the grown up stages.
        /// </summary>
        public void SetupGrownUpStagesParts(int plantLevel)
        {
            if (_fullSizePlantsContainer == null)
            {
                return;
            }

            if (_plantModel == null)
            {
                return;
            }

            // Keys of the buds that belong to the given level. They only decide which bud slots
            // also go into _levelBasedBudsLocations.
            HashSet<string> currentLevelBuds = _plantModel.GetAllLevelBuds(plantLevel);
            if (currentLevelBuds == null)
            {
                return;
            }
            
            Transform lastContainer = null;
            if (_fullSizePlantsContainer.Length > 0)
            {
                lastContainer = _fullSizePlantsContainer[_fullSizePlantsContainer.Length - 1];
            }
            
            bool isLastContainer = false;
            // Both lists are rebuilt from scratch on each call, so repeated calls do not pile up
            // stale slots.
            _levelBasedBudsLocations.Clear();
            _allBudsLocations.Clear();
            
            // Plant Model .
            foreach (Transform container in _fullSizePlantsContainer)
            {
                isLastContainer = container == lastContainer;
                
                // Only the first child of a container is taken as the plant model, and containers
                // that SetupGrownUpStageModel did not fill are skipped.
                if (container.childCount > 0)
                {
                    Transform plantModel = container.GetChild(0);
                    if (plantModel != null)
                    {
                        for(int i = 0; i < plantModel.childCount; ++i)
                        {
                            Transform plantPart = plantModel.GetChild(i);
                            if (plantPart != null)
                            {
								// Only empty slots get a prefab, chosen by the slot's own name, so
								// a second call does not stack parts.
								if (plantPart.childCount == 0)
								{
	                                GameObject plantPartPrefab = Singleton<DataManager>.instance.GetPlantPartPrefab(plantPart.name);
	                                if (plantPartPrefab != null)
	                                {
	                                    GameObject prefabInstance = GameObject.Instantiate(plantPartPrefab, Vector3.zero, Quaternion.identity);
	                                    PlantPartBaseView plantPartUi = prefabInstance.GetComponent<PlantPartBaseView>();
	                                    if (plantPartUi != null)
	                                    {
	                                        // Setup runs on the fresh instance before it is
	                                        // parented.
	                                        plantPartUi.Setup(_strainData);
	                                        
	                                        // Only last transform are cared about.
	                                        BudView bud = plantPartUi as BudView;
	                                        if (isLastContainer && bud != null)
	                                        {
	                                            // The key is built from the slot transform, not from
	                                            // the instance, so it matches the keys the model
	                                            // builds for the same slot.
	                                            string key = AnimatedPlantModel.BuildKey(plantPart);
	                                            
	                                            if (currentLevelBuds.Contains(key) && !_levelBasedBudsLocations.Contains(plantPart))
	                                            {
	                                                _levelBasedBudsLocations.Add(plantPart);
	                                            }

	                                            if (!_allBudsLocations.Contains(plantPart))
	                                            {
	                                                _allBudsLocations.Add(plantPart);
	                                            }
	                                        }
	                                    }

	                                    // worldPositionStays false places the part at the slot's
	                                    // local origin.
	                                    prefabInstance.transform.SetParent(plantPart, false);
	                                }
								}
								else if (isLastContainer && plantPart.GetChild(0).GetComponent<BudView>() != null)
								{
									// A slot that already holds a bud from an earlier call is
									// still recorded, which keeps the lists complete after
									// repeated calls. Only its first child is checked for a
									// BudView.
									string key = AnimatedPlantModel.BuildKey(plantPart);

									if (currentLevelBuds.Contains(key) && !_levelBasedBudsLocations.Contains(plantPart))
									{
										_levelBasedBudsLocations.Add(plantPart);
									}

									if (!_allBudsLocations.Contains(plantPart))
									{
										_allBudsLocations.Add(plantPart);
									}
								}
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Deactivates the containers rather than destroying their contents, so reactivating them
        /// shows the built stages again. Each array entry must be non-null.
        /// </summary>
        public void DisableAllStages()
        {
            if (_seedContainer != null)
            {
                _seedContainer.gameObject.SetActive(false);
            }
            
            if (_sproutsContainer != null)
            {
                foreach (Transform sprout in _sproutsContainer)
                {
                    sprout.gameObject.SetActive(false);
                }
            }
            
            if (_fullSizePlantsContainer != null)
            {
                foreach (Transform plant in _fullSizePlantsContainer)
                {
                    plant.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns true when the bud's world position lies inside the given rectangle, bounds
        /// included, and false when it falls outside on any side. For x from 0 to 10 and y from 0
        /// to 10, a bud at (10, 5) gives true and one at (10.1, 5) gives false.
        /// </summary>
        public bool isBudColliding(Transform bud, float minXfinger, float maxXfinger, float minYfinger, float maxYfinger)
        {
            bool canClick = true;
            
            float xPos = bud.position.x; //buds xPos
            float yPos = bud.position.y; //buds yPos
            
            if (xPos < minXfinger) // xPos lower than minX
            {
                canClick = false; //cannot click this bud
            }
            else if (xPos > maxXfinger) // xPos higher than maxX
            {
                canClick = false; //cannot click this bud
            }
            else if (yPos < minYfinger) // yPos lower than minY
            {
                canClick = false; //cannot click this bud
            }
            else if (yPos > maxYfinger) // yPos higher than maxY
            {
                canClick = false; //cannot click this bud
            }

            return canClick;
        }
        
        /// <summary>
        /// Takes a bud slot as stored in the location lists. Returns true only when the slot has
        /// exactly one child, that child has a BudView and the child is active itself; whether its
        /// parents are active is not checked.
        /// </summary>
        public bool isBudVisible(Transform budContainer)
        {
            if (budContainer == null)
                return false;
                
            if (budContainer.childCount == 1)
            {
                Transform bud = budContainer.GetChild(0);

                if (bud != null)
                {
                    BudView budView = bud.GetComponent<BudView>();
                    if (budView != null)
                    {
                        return budView.gameObject.activeSelf;
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Uses the same slot shape as isBudVisible: an only child carrying a BudView is
        /// deactivated, and anything else is left alone.
        /// </summary>
        public void HideBud(Transform budContainer)
        {
            if (budContainer == null)
                return;
                
            if (budContainer.childCount == 1)
            {
                Transform bud = budContainer.GetChild(0);

                if (bud != null)
                {
                    BudView budView = bud.GetComponent<BudView>();
                    if (budView != null)
                    {
						budView.gameObject.SetActive(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Resets the last full-size model. Slots holding a single bud are hidden, slots holding a
        /// single other plant part are shown, and slots with zero or several children are activated
        /// themselves. A single child without a PlantPartBaseView keeps its state.
        /// </summary>
        public void HideAllBuds()
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            if (_fullSizePlantsContainer.Length == 0)
                return;
            
            Transform lastContainer = null;
            lastContainer = _fullSizePlantsContainer[_fullSizePlantsContainer.Length - 1];
            if (lastContainer == null)
                return;
            
            if (lastContainer.childCount == 0)
                return;
            
            Transform plantModel = lastContainer.GetChild(0);
            if (plantModel == null)
                return;
            
            if (plantModel.childCount == 0)
                return;
            
            for(int pp = 0; pp < plantModel.childCount; ++pp)
            {
                Transform plantPart = plantModel.GetChild(pp);
                if (plantPart != null)
                {
                    if (plantPart.childCount == 1)
                    {
                        Transform bud = plantPart.GetChild(0);
                        PlantPartBaseView plantPartUi = bud.GetComponent<PlantPartBaseView>();
                        if (plantPartUi != null)
                        {
                            BudView budView = plantPartUi as BudView;
                            if (budView != null)
                            {
                                bud.gameObject.SetActive(false);
                            }
                            else
                            {
                                bud.gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        plantPart.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Reveals the buds added at a stage while keeping those already earned. A bud in the stage
        /// diff is shown; a bud in neither the diff nor the set for the card's current level is
        /// hidden; a bud only in the level set keeps its state. The level comes from
        /// _strainData.cardRecord.level, not from Setup. A null or empty set changes nothing.
        /// </summary>
        public void ShowStageRelatedBuds(int stage)
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            if (_fullSizePlantsContainer.Length == 0)
                return;
            
            Transform lastContainer = null;
            lastContainer = _fullSizePlantsContainer[_fullSizePlantsContainer.Length - 1];
            if (lastContainer == null)
                return;
            
            if (lastContainer.childCount == 0)
                return;
            
            Transform plantModel = lastContainer.GetChild(0);
            if (plantModel == null)
                return;
            
            if (plantModel.childCount == 0)
                return;
                
            HashSet<string> currentBudsDiff = _plantModel.GetBudsDiff(stage);
            if (currentBudsDiff == null)
                return;
            
            if (currentBudsDiff.Count == 0)
                return;
            
            HashSet<string> currentOverBuds = _plantModel.GetAllLevelBuds(_strainData.cardRecord.level);
            if (currentOverBuds == null)
                return;
            
            if (currentOverBuds.Count == 0)
                return;
            
            for(int pp = 0; pp < plantModel.childCount; ++pp)
            {
                Transform plantPart = plantModel.GetChild(pp);
                if (plantPart != null)
                {
                    if (plantPart.childCount == 1)
                    {
                        Transform bud = plantPart.GetChild(0);
                        PlantPartBaseView plantPartUi = bud.GetComponent<PlantPartBaseView>();
                        if (plantPartUi != null)
                        {
                            BudView budView = plantPartUi as BudView;
                            if (budView != null)
                            {
                                string key = AnimatedPlantModel.BuildKey(plantPart);

                                if (currentBudsDiff.Contains(key))
                                {
                                    // Low quality? Remove extra layer.
                                    if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.LOW)
                                    {
                                        // On low quality the GrowUI component is disabled before
                                        // activation, so the bud appears without that effect.
                                        GrowUI appearEffect = bud.GetComponent<GrowUI>();
                                        if (appearEffect != null)
                                        {
                                            appearEffect.enabled = false;
                                        }
                                    }
                                    
                                    bud.gameObject.SetActive(true);
                                }
                                else if (!currentOverBuds.Contains(key))
                                {
                                    bud.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                bud.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            bud.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        plantPart.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Number of buds that appear at the given stage, or 0 when the model has no set for it.
        /// </summary>
        public int GetBudCount(int stage)
        {
            HashSet<string> currentBudsDiff = _plantModel.GetBudsDiff(stage);
            if (currentBudsDiff == null)
                return 0;
            
            return currentBudsDiff.Count;
        }

        public void StartBudContinuousAnimation(int currentStage, float stageRemainingDurationInSec)
        {
            // Buds.
            HashSet<string> currentBudsDiff = _plantModel.GetBudsDiff(currentStage);
            if (currentBudsDiff == null)
                return;
            
            int budsCount = currentBudsDiff.Count;
            
            // Check if there's no buds to be showed.
            if (budsCount == 0)
                return;

            // Copies the set into a list so buds can be taken in order and removed one at a time.
            _budsSpawnList = new List<string>(currentBudsDiff);
            
            float durationInMs = stageRemainingDurationInSec * 1000.0f;
            // The cast applies before the division, so the remaining time is split evenly into
            // whole milliseconds per bud. For example, 10 s and 4 buds give 10000 / 4 = 2500 ms
            // per step. Less than one millisecond per bud gives a step of 0.
            int stepDurationMs = (int)durationInMs / budsCount;

            // First buds spawn should start soon.
            DateTime startTime = DateTime.Now;
            // The trigger spans from now to one step later, so the first bud comes after one step
            // rather than at the end of the stage.
            DateTime endTime = startTime.AddMilliseconds(stepDurationMs);

            if (_spawnTimer == null)
            {
                _spawnTimer = TimeService.instance.CreateTrigger(startTime, 
                                                                 endTime, 
                                                                 BudSpawnCallback, 
                                                                 true);
            }
            else
            {
                // Reusing the existing trigger keeps a single timer; a new call replaces both its
                // window and the spawn queue.
                TimeService.instance.AmendTrigger(_spawnTimer,
                                                  startTime,
                                                  endTime, 
                                                  BudSpawnCallback,
                                                  true, 
                                                  true);
            }
        }
        
        /// <summary>
        /// Each call reveals the first queued bud and removes it. Once the queue is empty, the call
        /// cancels the trigger, so n buds take n calls plus one more to stop.
        /// </summary>
        private void BudSpawnCallback()
        {
            if (_budsSpawnList == null)
            {
                TimeService.instance.CancelTrigger(ref _spawnTimer);
            }

            // Get key.
            if (_budsSpawnList.Count > 0)
            {
                string key = _budsSpawnList[0];
                
                // Show.
                ShowBud(key);
                
                // Remove.
                _budsSpawnList.RemoveAt(0);
            }
            else
            {
                TimeService.instance.CancelTrigger(ref _spawnTimer);
            }
        }
        
        /// <summary>
        /// Scans every slot of the last full-size model and activates each single bud whose key
        /// equals the given key. The loop does not stop at the first match.
        /// </summary>
        private void ShowBud(string key)
        {
            if (_fullSizePlantsContainer == null)
                return;
            
            if (_fullSizePlantsContainer.Length == 0)
                return;
            
            Transform lastContainer = null;
            lastContainer = _fullSizePlantsContainer[_fullSizePlantsContainer.Length - 1];
            if (lastContainer == null)
                return;
            
            if (lastContainer.childCount == 0)
                return;
            
            Transform plantModel = lastContainer.GetChild(0);
            if (plantModel == null)
                return;
            
            if (plantModel.childCount == 0)
                return;

            for(int pp = 0; pp < plantModel.childCount; ++pp)
            {
                Transform plantPart = plantModel.GetChild(pp);
                if (plantPart != null)
                {
                    if (plantPart.childCount == 1)
                    {
                        Transform bud = plantPart.GetChild(0);
                        PlantPartBaseView plantPartUi = bud.GetComponent<PlantPartBaseView>();
                        if (plantPartUi != null)
                        {
                            BudView budView = plantPartUi as BudView;
                            if (budView != null)
                            {
                                string tempKey = AnimatedPlantModel.BuildKey(plantPart.transform);
                                if (tempKey == key)
                                {
                                    // Low quality? Remove extra layer.
                                    if (EtSingletonComponent<CdGameManager>.instance.userData.plantRenderingQuality == PlantQuality.LOW)
                                    {
                                        GrowUI appearEffect = bud.GetComponent<GrowUI>();
                                        if (appearEffect != null)
                                        {
                                            appearEffect.enabled = false;
                                        }
                                    }
                                
                                    bud.gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
