/*
 * Holds a string that Unity serializes but hides in the inspector, readable only through a
 * property and an implicit conversion to string.
 */
using System;
using System.Security.Cryptography;
using SoltaVex.Core;
using SoltaVex.ThirdParty.LitJson;

[Serializable]
public class ImmutableString
{
    [UnityEngine.SerializeField, UnityEngine.HideInInspector]
    private string _value = string.Empty;

    public ImmutableString() { }

    public string value { get { return _value; } }

    public static implicit operator string(ImmutableString immutableString)
    {
        return immutableString._value;
    }
}
