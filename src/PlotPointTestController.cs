/*
 * Holds a serialized PlotPointDialog reference and defines no behaviour of its own.
 */
using UnityEngine;

public class PlotPointTestController : MonoBehaviour
{
    [SerializeField]
    private PlotPointDialog _plotPointDialog;
}
