/*
 * Lets a field typed by interface T survive Unity serialization. Before serializing, the held
 * instance is copied into a UnityEngine.Object field, and after deserializing it is cast back. An
 * instance that is not a UnityEngine.Object, or a target not implementing T, becomes null.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core
{
    [Serializable]
    public class SerializedInterface<T> : SerializedInterface, ISerializationCallbackReceiver where T : class
    {
        [SerializeField]
        private UnityEngine.Object _target;

        private T _interface;

        public SerializedInterface(T target)
        {
            _interface = target;
        }

        public T AsInteface()
        {
            return _interface;
        }

        public override Type GetInterfaceType()
        {
            return typeof(T);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _target = _interface as UnityEngine.Object;
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _interface = _target as T;
        }
    }
}
