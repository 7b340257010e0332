/*
 * Lifts GameObjects onto this dim-screen object while a copy holds each one's place in its old
 * hierarchy, then puts them back. createDuplicateAndSetDim runs a two-frame coroutine that builds
 * the copy, moves the original here and records the pair. removeDim uses those pairs to restore
 * every recorded child and then destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints;
using UnityEngine;

public class DimScreen : MonoBehaviour
{
    /// <summary>
    /// Original-to-copy pairs, recreated empty on each enable.
    /// </summary>
    private Dictionary<GameObject, GameObject> _references;

	public void OnEnable()
	{
		_references = new Dictionary<GameObject, GameObject>();
	}

	public void saveReferences(GameObject original, GameObject duplicate)
	{
		_references.Add(original, duplicate);
	}

	public GameObject GetDuplicate(GameObject original)
	{
		if (_references.ContainsKey(original))
		{ 
			return _references[original];
		}

		return null;
	}
 
	private IEnumerator createDuplicate(GameObject original)
	{
		GameObject duplicate = null;
		
		int index = original.transform.GetSiblingIndex();
		Vector3 scale = original.transform.localScale;

		// Searches the object and its ancestors; without an IDuplicatable, Instantiate clones the
		// object instead.
		var duplicatable = original.GetComponentInParent<IDuplicatable>();
        if (duplicatable != null)
        {
            duplicate = duplicatable.CreateVisualDuplicate();
        }
        else
        {
            duplicate = Instantiate(original);
        }

		duplicate.transform.SetParent(original.transform.parent, false);
		// Taking the original's index pushes the original one slot later.
		duplicate.transform.SetSiblingIndex(index);
		duplicate.transform.localScale = scale;

		yield return null;

		// Local values are kept, so the world position is corrected a frame later from the copy.
		original.transform.SetParent(gameObject.transform, false);

		yield return null;

		original.transform.position = duplicate.transform.position;

		// Recorded last, so removeDim skips an original whose coroutine has not finished; Add
		// throws on an original already recorded.
		saveReferences(original, duplicate);
	}

	public Coroutine createDuplicateAndSetDim(GameObject original)
	{
		return StartCoroutine(createDuplicate(original));
	 } 

	public void removeDim()
	{
		// Gathered first since reparenting would alter the children being iterated.
		List<Transform> transformsToRemove = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (GetDuplicate(child.gameObject) != null)
			{
				transformsToRemove.Add(child);
			}
		} 
		 
		foreach (Transform child in transformsToRemove)
		{
			GameObject duplicate = GetDuplicate(child.gameObject);

			int index = duplicate.transform.GetSiblingIndex();
			child.SetParent(duplicate.transform.parent);
			child.SetSiblingIndex(index);  
			Destroy(duplicate);
		}  
		Destroy(gameObject);
	    PlotPointDialog.dimScreen = null;
	}
}
