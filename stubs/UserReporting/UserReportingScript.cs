// Stand-in for the Unity User Reporting SDK's UserReportingScript (the in-game bug report form) and its UserReport.
// A report is created and kept in memory; submitting it raises UserReportSubmitting and keeps it; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Unity.Cloud.UserReporting
{
    public class UserReport
    {
        public string Summary;
        public string Description;
        public DateTime CreatedAt;
    }
}

public class UserReportingScript : MonoBehaviour
{
    public UnityEvent UserReportSubmitting = new UnityEvent();

    private readonly List<Unity.Cloud.UserReporting.UserReport> submitted = new List<Unity.Cloud.UserReporting.UserReport>();

    /// <summary>The report being filled in, or null.</summary>
    public Unity.Cloud.UserReporting.UserReport CurrentUserReport { get; private set; }

    public void CreateUserReport()
    {
        CurrentUserReport = new Unity.Cloud.UserReporting.UserReport { CreatedAt = DateTime.UtcNow };
    }

    /// <summary>What the form's submit button does: raises UserReportSubmitting and keeps the report in memory.</summary>
    public void SubmitUserReport()
    {
        if (CurrentUserReport == null)
            return;
        UserReportSubmitting.Invoke();
        submitted.Add(CurrentUserReport);
        CurrentUserReport = null;
    }
}
