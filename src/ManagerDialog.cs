/*
 * A dialog type that adds no behaviour of its own to DialogBase.
 */
using UnityEngine;

using ElriNix;
using SoltaVex.Core;

public class ManagerDialog : DialogBase
{
}
