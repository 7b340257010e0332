using System;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Cross-platform implementation of interface serialization using ScriptableObjects.
    /// </summary>
    [Serializable]
    public abstract class SerializedInterface
    {
        /// <summary>
        /// Returns the interface type that the derived class stands for.
        /// </summary>
        public abstract Type GetInterfaceType();
    }
}
