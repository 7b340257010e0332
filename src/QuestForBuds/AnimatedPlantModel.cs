/*
 * Decides which bud positions a plant shows at each grown-up stage for a given level. For each
 * stage it reads the bud children of the full-size prefab, finds the buds absent from the previous
 * stage, and keeps a random share of them that grows with level; results are cached per level.
 * Buds are keyed by integer local position, so the same spot in different stage prefabs counts as
 * one bud. GetBudsDiff builds a level on first request, and a missing stage prefab clears the
 * strain so later queries return null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using QuestForBuds;
using ElriNix;

namespace QuestForBuds
{
    public class AnimatedPlantModel
    {
        private StrainData _strainData;
        /// <summary>
        /// The share of new buds shown at levels below 2.
        /// </summary>
        private const float _baseValue = 0.4f;                              // must be [ 0, 1 ]
        /// <summary>
        /// The base of the per-level growth term in ComputeBudsRatio.
        /// </summary>
        private const float _progressionFactor = 0.5f;                      // can be anything
        /// <summary>
        /// Every bud key seen per stage across all levels built so far; used to find which buds a
        /// stage adds over the one before.
        /// </summary>
        private Dictionary<int, HashSet<string>> _allBudsPerStage = new Dictionary<int, HashSet<string>>();
        private Dictionary<int, HashSet<string>> _diffBudsPerStage = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// The union of the chosen buds of all stages for a level.
        /// </summary>
        private Dictionary<int, HashSet<string>> _allBudsPerLevel = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// Maps level, then stage, to the randomly chosen new buds for that stage; this is what
        /// GetBudsDiff returns.
        /// </summary>
        private Dictionary<int, Dictionary<int, HashSet<string>>> _budsDiffPerStagePerCardLevel = new Dictionary<int, Dictionary<int, HashSet<string>>>();

        public static string BuildKey(Transform transform)
        {
            // Truncates toward zero, so a local position of (3.7, -2.9) gives the key "3:-2", and
            // nearby positions can share a key.
            return ((int)transform.localPosition.x).ToString() + ":" + ((int)transform.localPosition.y).ToString();
        }

        public void Initialize(StrainData strainData, int plantLevel)
        {
            if (strainData == null)
            {
                return;
            }

            _strainData = strainData;
            // Builds this level right away; other levels are built on demand by GetBudsDiff.
            BuildBudLocations(plantLevel);
        }

        public HashSet<string> GetBudsDiff(int stageId)
        {
            if (_strainData == null)
            {
                return null;
            }

            // Uses the level stored on the strain's card record.
            var plantLevel = _strainData.cardRecord.level;
            return GetBudsDiff(stageId, plantLevel);
        }

        public HashSet<string> GetBudsDiff(int stageId, int plantLevel)
        {           
            if (_strainData == null)
            {
                return null;
            }

            Dictionary<int, HashSet<string>> budsPerStage;
            if (!_budsDiffPerStagePerCardLevel.TryGetValue(plantLevel, out budsPerStage))
            {
                // On failure this clears the cache and the strain, so the second lookup misses and
                // null is returned.
                BuildBudLocations(plantLevel);

                if (!_budsDiffPerStagePerCardLevel.TryGetValue(plantLevel, out budsPerStage))
                {
                    return null;
                }
            }

            // Any stage outside GrownUp1 to GrownUp4 has no entry and gives null.
            if (!budsPerStage.ContainsKey(stageId))
            {
                return null;
            }
                
            return budsPerStage[stageId];
        }

        public HashSet<string> GetAllLevelBuds(int plantLevel)
        {           
            if (_strainData == null)
            {
                return null;
            }

            HashSet<string> buds;
            // Unlike GetBudsDiff, this does not build a missing level, so it returns null for any
            // level not yet built.
            _allBudsPerLevel.TryGetValue(plantLevel, out buds);
            return buds;
        }

        private bool BuildBudLocations(int plantLevel)
        {            
            if (_strainData == null)
            {
                return false;
            }

            Dictionary<int, HashSet<string>> budsPerStagePerCardLevel;
            if (!_budsDiffPerStagePerCardLevel.TryGetValue(plantLevel, out budsPerStagePerCardLevel))
            {
                budsPerStagePerCardLevel = new Dictionary<int, HashSet<string>>();
                _budsDiffPerStagePerCardLevel.Add(plantLevel, budsPerStagePerCardLevel);
            }

            float computedRatio = ComputeBudsRatio(plantLevel);
            HashSet<string> allBuds;
            if (!_allBudsPerLevel.TryGetValue(plantLevel, out allBuds))
            {
                allBuds = new HashSet<string>();
                _allBudsPerLevel.Add(plantLevel, allBuds);
            }

            var newBudKeys = new List<string>();
            // Stages are walked in order, so each stage's previous set is filled before it is
            // compared; for GrownUp1 the stage before it is never stored, so all of its buds count
            // as new.
            for (var stageId = (int)PlantStage.GrownUp1; stageId <= (int)PlantStage.GrownUp4; ++stageId)
            {
                var plantPrefab = Singleton<DataManager>.instance.GetPlantFullSizePrefab(_strainData.Strain, _strainData.Rarety, stageId);

                if (plantPrefab != null)
                {
                    HashSet<string> stageBuds;
                    if (!_allBudsPerStage.TryGetValue(stageId, out stageBuds))
                    {
                        stageBuds = new HashSet<string>();
                        _allBudsPerStage.Add(stageId, stageBuds);
                    }

                    HashSet<string> stageBudsDiff;
                    if (!_diffBudsPerStage.TryGetValue(stageId, out stageBudsDiff))
                    {
                        stageBudsDiff = new HashSet<string>();
                        _diffBudsPerStage.Add(stageId, stageBudsDiff);
                    }

                    HashSet<string> neverAppearedBuds;
                    if (!budsPerStagePerCardLevel.TryGetValue(stageId, out neverAppearedBuds))
                    {
                        neverAppearedBuds = new HashSet<string>();
                        budsPerStagePerCardLevel.Add(stageId, neverAppearedBuds);
                    }

                    // get the list of all possible locations
                    newBudKeys.Clear();
                    for (var childId = 0; childId < plantPrefab.transform.childCount; ++childId)
                    {
                        var child = plantPrefab.transform.GetChild(childId);
                        // Only direct children whose name contains "Bud" count; nested objects are
                        // not searched.
                        if (child != null && child.gameObject.name.Contains("Bud"))
                        {
                            var budKey = BuildKey(child.transform);
                            stageBuds.Add(budKey);

                            HashSet<string> previousStageBuds;
                            if (_allBudsPerStage.TryGetValue(stageId - 1, out previousStageBuds))
                            {
                                if (!previousStageBuds.Contains(budKey))
                                {
                                    stageBudsDiff.Add(budKey);
                                    newBudKeys.Add(budKey);
                                }
                            }
                            else
                            {
                                stageBudsDiff.Add(budKey);
                                newBudKeys.Add(budKey);
                            }
                        }
                    }

                    if (newBudKeys.Count > 0)
                    {
                        int newBudCount = newBudKeys.Count;
                        // At least one bud is shown whenever a stage adds any: 7 new buds at level
                        // 1 (ratio 0.4) gives (int)2.8 = 2, and at level 3 (ratio 0.75) gives 5.
                        int budsToShow = Mathf.Max((int)(newBudCount * computedRatio), 1);

                        for (int budId = 0; budId < budsToShow; ++budId)
                        {
                            if (newBudKeys.Count == 0)
                            {
                                break;
                            }

                            // Draws without replacement, so each chosen key is distinct.
                            var randomIndex = UnityEngine.Random.Range(0, newBudKeys.Count);
                            var budKey = newBudKeys[randomIndex];

                            newBudKeys.RemoveAt(randomIndex);
                            neverAppearedBuds.Add(budKey);
                            allBuds.Add(budKey);
                        }
                    }
                }
                else
                {
                    // available plants did not cover all types of levels, remove the strain temporarily
                    _budsDiffPerStagePerCardLevel.Clear();
                    // After this, every public query returns null until Initialize is called again
                    // with strain data.
                    _strainData = null;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Recursive: each level's ratio is the previous one times (1 + 0.5^(level-1)), starting
        /// from 0.4 below level 2, so levels 2, 3 and 4 give 0.6, 0.75 and about 0.84.
        /// </summary>
        private float ComputeBudsRatio(int level)
        {
            if (level < 2)
            {
                return _baseValue;
            }

            return ComputeBudsRatio(level - 1) * (1 + (Mathf.Pow(_progressionFactor, level - 1)));
        }
    }
}
