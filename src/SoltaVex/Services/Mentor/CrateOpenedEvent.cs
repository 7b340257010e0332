/*
 * Builds the `crateOpened` Mentor event. The item name and source pass through the base
 * `FormatString` with a limit of 64. The reward list is flattened to text, with each entry written
 * as the name, a comma, the amount and a pipe, then passed through `FormatString` with a limit of
 * 256. `AddEventData` adds the three fields after the base data.
 */
using ElriNix;
using QuestForBuds;
using System;
using System.Collections.Generic;

namespace SoltaVex.Services.Mentor
{
  public class CrateOpenedEvent : MentorEvent
  {
    private const int varcharSize = 64;
    private const int rewardFieldSize = 256;
    private const char separator = ',';
    private const char rewardDelimiter = '|';

    protected string _itemName;
    protected string _source;
    protected string _reward;

    private readonly char[] forbiddenFormatterCharacters = new char[] { separator, rewardDelimiter }; 

    // ==============
    //  PUBLIC METHODS
    // ==============

    public CrateOpenedEvent(
        string itemName,
        string source,
        List<KeyValuePair<BaseItem, int>> rewardList)
        : base("crateOpened")
    {

      _itemName = FormatString(itemName, varcharSize);
      _source = FormatString(source, varcharSize);

      // convert dictionary to a string if items and amount
      string rewardStringList = string.Empty;
      foreach (KeyValuePair<BaseItem, int> rewardItem in rewardList)
      {
        // this would be best implemented as a dictionary<string,int> however, our current Azure schema doesn't support it, etc
        string rewardItemName = rewardItem.Key.Name;
        // A comma or pipe inside a name would break the list format, so both become spaces. For
        // example, "Gold, Bar" ×5 and "Gem" ×2 become `Gold  Bar,5|Gem,2|`.
        int separatorPosition = rewardItemName.IndexOfAny(forbiddenFormatterCharacters);
        if(separatorPosition != -1)
        {
          rewardItemName = rewardItemName.Replace(separator, ' ');
          rewardItemName = rewardItemName.Replace(rewardDelimiter, ' ');
        }
        // Every entry ends with the delimiter, including the last one, and an empty list gives an
        // empty string. `rewardList` must not be null, since `foreach` over null throws.
        rewardStringList += rewardItemName + separator + rewardItem.Value.ToString() + rewardDelimiter;
      }
      _reward = FormatString(rewardStringList, rewardFieldSize);
   }

    // ==============
    //  INTERNAL METHODS
    // ==============

    public override void AddEventData(System.Collections.Hashtable data)
    {
      base.AddEventData(data);

      // add the following to server's data structure
      data["source"] = _source;
      data["item_name"] = _itemName;
      data["reward"] = _reward;
    }
  }
}
