/*
 * Forwards Unity errors to the Mentor service as error events. Two paths feed `ReportErrorEvent`:
 * the `logMessageReceived` handler, which picks out Exception and Error entries, and `Update`,
 * which polls for stored crash reports every frame.
 */
using SoltaVex.Services.Mentor;
using ElriNix;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MentorErrorReporter : EtSingletonComponent<MentorErrorReporter>
{
  private CrashReport[] _availableReports = null;

  public void Initialize()
  {
    // Removing the handler before adding it keeps a repeated `Initialize` call from registering it
    // twice, which would send each error twice.
    Application.logMessageReceived -= HandleLogMessageReceived;
    Application.logMessageReceived += HandleLogMessageReceived;
  }

  void Update()
  {
    _availableReports = CrashReport.reports;
    if (_availableReports == null)
    {
      return;
    }

    for (int count = _availableReports.Length, i = 0; i < count; ++i)
    {
      CrashReport cr = _availableReports[i];
      ReportErrorEvent(cr.text, "Exception", string.Empty, "CrashReport");
      // Removing each report after sending it keeps the next frame's poll from reporting it again.
      cr.Remove();
    }
  }

  private void HandleLogMessageReceived(string condition, string stackTrace, LogType type)
  {
    if (type == LogType.Exception || type == LogType.Error)
    {
      ReportErrorEvent(stackTrace, type.ToString(), condition, "UnityLog");
    }
  }

  private void ReportErrorEvent(string stackTrace, string type, string reason, string source)
  {
    // Errors raised before a session starts are dropped here, not queued for later.
    if (Mentor.Instance.isSessionStarted)
    {
      Mentor.Instance.SendEvent(new ErrorEvent(stackTrace, (type).ToString(), reason, string.Empty, source, string.Empty));
    }
  }
}
