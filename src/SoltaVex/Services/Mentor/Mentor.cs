using System.Collections.Generic;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// The analytics service: holds the configuration and the loggers, and hands every event sent to
    /// it to each logger. Events sent before it can send are kept and handed to the first logger
    /// added; session events are dropped instead.
    /// </summary>
    public class Mentor : ElriNix.Singleton<Mentor>
    {
        #region Fields
        private readonly List<Logger> _loggers = new List<Logger>();
        private readonly List<MentorEvent> _waitingEvents = new List<MentorEvent>();
        private bool _isSetUp;
        #endregion

        #region Properties
        public MentorConfig config { get; private set; }
        public IMentorUserData userData { get; private set; }

        /// <summary>
        /// True once Setup has run and a logger has been added.
        /// </summary>
        public bool canSendEvents { get { return _isSetUp && _loggers.Count > 0; } }

        /// <summary>
        /// Set by sending a SessionBeginEvent, cleared by sending a SessionEndEvent.
        /// </summary>
        public bool isSessionStarted { get; private set; }
        #endregion

        #region Methods
        public Mentor()
        {
            config = new MentorConfig();
        }

        /// <summary>
        /// Stores the configuration the loggers read when they are built, so it runs before
        /// AddLogger. A new setup starts with no loggers.
        /// </summary>
        public void Setup(MentorConfig config, IMentorUserData userData)
        {
            this.config = config;
            this.userData = userData;
            _loggers.Clear();
            _isSetUp = true;
        }

        public void AddLogger<T>() where T : Logger, new()
        {
            _loggers.Add(new T());
            if (canSendEvents && _waitingEvents.Count > 0)
            {
                List<MentorEvent> waitingEvents = new List<MentorEvent>(_waitingEvents);
                _waitingEvents.Clear();
                _loggers[0].LogBatchEvents(waitingEvents);
            }
        }

        public void SendEvent(MentorEvent mentorEvent)
        {
            bool isSessionEvent = mentorEvent is SessionBeginEvent || mentorEvent is SessionEndEvent;
            if (!canSendEvents)
            {
                if (!isSessionEvent)
                {
                    _waitingEvents.Add(mentorEvent);
                }
                return;
            }
            if (isSessionEvent)
            {
                isSessionStarted = mentorEvent is SessionBeginEvent;
            }
            if (config.showDebugEvents)
            {
                UnityEngine.Debug.Log("[Mentor] Event: " + mentorEvent.eventName);
            }
            for (int i = 0; i < _loggers.Count; i++)
            {
                _loggers[i].LogEvent(mentorEvent);
            }
        }
        #endregion
    }
}
