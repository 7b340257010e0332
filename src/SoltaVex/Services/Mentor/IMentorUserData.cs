using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// The player record the analytics service reports events for.
    /// </summary>
    public interface IMentorUserData
    {
        /// <summary>
        /// The player's id and level, added to every event.
        /// </summary>
        Hashtable GetUserStats();
    }
}
