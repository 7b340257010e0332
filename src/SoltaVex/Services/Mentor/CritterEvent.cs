/*
 * Builds the `critter` Mentor event. The name passes through the base `FormatString` with a limit
 * of 64, while the duration and claimed flag are kept as given. `AddEventData` adds all three
 * under their server keys after the base data.
 */
namespace SoltaVex.Services.Mentor
{
  public class CritterEvent : MentorEvent
  {
    private const int varcharSize = 64;

    protected string _critterName;
    protected int _duration;
    protected bool _isClaimed;

    // ==============
    //  PUBLIC METHODS
    // ==============

    public CritterEvent(
        string critterName,
        int duration,
        bool isClaimed)
        : base("critter")
    {

      _critterName = FormatString(critterName, varcharSize);
      _duration = duration;
      _isClaimed = isClaimed;
    }

    // ==============
    //  INTERNAL METHODS
    // ==============

    public override void AddEventData(System.Collections.Hashtable data)
    {
      base.AddEventData(data);

      // add the following to server's data structure
      data["critter_name"] = _critterName;
      data["duration"] = _duration;
      data["is_claimed"] = _isClaimed;
    }
  }
}
