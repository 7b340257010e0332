/*
 * Plot-point action that adds or removes a highlight prefab instance on a named object under one
 * of the screen manager's screen parts. With _active set it instantiates the prefab as a child of
 * the target at the serialized position, size and sibling index; otherwise it destroys the first
 * child whose name contains the prefab's name. A missing prefab, name, part or target ends the
 * action without effect.
 */
using System.Collections;
using UnityEngine;
using ElriNix;
using SoltaVex.Core;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class Highlight : PlotPointAction
    {
        [SerializeField] private GameObject _highlightPrefab;
        [SerializeField] private ScreenPart _category;
        [SerializeField] private string _targetName;
        [SerializeField] private bool _active;
        [SerializeField] private Vector2 _position;
        [SerializeField] private Vector2 _size;
        [SerializeField] private int _siblingIndex;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            if (_highlightPrefab == null)
            {
                yield break;
            }

            if (string.IsNullOrEmpty(_targetName))
            {
                yield break;
            }

            Transform category = ScreenManager.instance.GetParentTransform(_category);
            if (category == null)
            {
                yield break;
            }

            Transform target = category.FindDeepChild(_targetName);
            if (target == null)
            {
                yield break;
            }

            if (_active)
            {
                GameObject instantiation = GameObject.Instantiate(_highlightPrefab, Vector3.zero, Quaternion.identity);
                if (instantiation == null)
                {
                    yield break;
                }
                // Passing false means world position is not preserved, so the local position,
                // scale and size set next are relative to the target.
                instantiation.transform.SetParent(target, false);
                instantiation.transform.localScale = Vector3.one;
                instantiation.transform.localPosition = _position;
				
				RectTransform xform = instantiation.transform as RectTransform;
				if (xform != null)
				{
					xform.sizeDelta = _size;
				}
                // Sibling index sets draw order among the target's UI children, with later
                // siblings rendering over earlier ones.
                instantiation.transform.SetSiblingIndex(_siblingIndex);
            }
            else
            {
                Transform removal = null;
                Transform currentChild = null;

                for (int i = 0; i < target.childCount; i++)
                {
                    currentChild = target.GetChild(i);
                    // Name containment matches instances because Unity names clones after the
                    // prefab with a "(Clone)" suffix; only the first match is destroyed per
                    // perform.
                    if (currentChild.gameObject.name.Contains(_highlightPrefab.name))
                    {
                        removal = currentChild;
                        break;
                    }
                }
                if (removal != null)
                {
                    Destroy(removal.gameObject);
                }
            }
            yield break;
        }
    }
}
