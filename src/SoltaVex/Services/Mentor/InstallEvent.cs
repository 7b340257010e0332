/*
 * Records an install as an "install" analytics event, adding its install type, source and campaign
 * after the base event name and user stats.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// The first start of the game on a device.
    /// </summary>
    public class InstallEvent : MentorEvent
    {
        public enum InstallType
        {
            New
        }

        private const int varcharSize = 64;

        protected InstallType _installType;
        protected string _source;
        protected string _campaign;

        public InstallEvent(InstallType installType, string source, string campaign)
            : base("install")
        {
            _installType = installType;
            _source = FormatString(source, varcharSize);
            _campaign = FormatString(campaign, varcharSize);
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            // The enum is sent by name, so New goes out as the string "New" rather than the number
            // 0.
            data["install_type"] = _installType.ToString();
            data["source"] = _source;
            data["campaign"] = _campaign;
        }
    }
}
