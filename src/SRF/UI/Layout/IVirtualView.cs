/*
 * A virtual view receives its data through a single untyped setter.
 */
using UnityEngine;

namespace SRF.UI.Layout
{
    public interface IVirtualView
    {
        void SetDataContext(object data);
    }
}
