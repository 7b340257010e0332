/*
 * Stores a Type as its assembly-qualified name so Unity can serialize it. The name is resolved on
 * first read and the result cached; a name that does not resolve yields null and is retried on
 * each read.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core
{
    [Serializable]
    public class TypeReference
    {
        public Type type
        {
            get { return _typeCache ?? (_typeCache = Type.GetType(_typeName)); }
            set
            {
                _typeCache = value;
                _typeName = _typeCache.AssemblyQualifiedName;
            }
        }

        [SerializeField]
        private string _typeName;

        private Type _typeCache;

        public static explicit operator Type(TypeReference typeReference)
        {
            return typeReference.type;
        }
    }
}
