/*
 * Plain holder for currency and item fields; nothing here checks or fills them.
 */
using QuestForBuds;
using ElriNix;

namespace SoltaVex.Services.Mentor
{
  public class MentorInfo
  {
    public string currencyName;
    public float amount;
    public string source;
    public string subSource;
    public string itemType;
    public string itemName;
    public int itemAmount;

    public MentorInfo()
    {
    }
  }
}
