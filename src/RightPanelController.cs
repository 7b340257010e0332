/*
 * Every frame, makes each grid cell active exactly when its contents object's own active flag is
 * set. A cell whose contents are hidden is hidden too.
 */
using UnityEngine;

public class RightPanelController : MonoBehaviour
{
    [SerializeField]
    private GridCell[] _gridCells;
    void Update()
    {
      for (int i = 0; i < _gridCells.Length; i++)
      {
        _gridCells[i].gridCellObject.SetActive(
          _gridCells[i].cellContentsObject.activeSelf);
      }
    }

    [System.Serializable]
    private class GridCell
    {
      public GameObject gridCellObject;
      public GameObject cellContentsObject;
    }
}
