/*
 * Holds a list of key-to-colour pairs in a ScriptableObject asset and looks colours up by key
 * through the asset instance that DataManager holds.
 */
#region Namespaces

using System.Collections.Generic;
using ElriNix;
using UnityEngine;

#endregion


[CreateAssetMenu( menuName = "Settings/Color Dictionary" )]
public class ColorDictionary : ScriptableObject
{
  #region Public static methods

  /// <summary>
  /// Returns the colour of the first entry whose key matches exactly, or null when DataManager has
  /// no dictionary asset or no entry matches; any duplicate keys after the first are never reached.
  /// </summary>
  public static Color? GetColor( string key )
  {
    Color? color = null;
    ColorDefinition colorDefinition = null;
    
    if( DataManager.Instance.colorDictionary != null )
    {
      colorDefinition = DataManager.Instance.colorDictionary.dictionary.Find( x => x.Key == key );
    }
    if( colorDefinition != null )
    {
      color = colorDefinition.Value;
    }

    return color;
  }

  #endregion
    
    
  #region Public fields

  public List<ColorDefinition> dictionary;

  #endregion
}

[System.Serializable]
public class ColorDefinition
{
  #region Constructors

  public ColorDefinition( string key, Color color )
  {
    Key = key;
    Value = color;
  }

  #endregion
    
    
  #region Public fields

  public string Key;
  public Color Value;

  #endregion
}
