// Stand-in for the Unity User Reporting SDK's UserReportingScript (the in-game bug report form): the game asks for a
// new report and listens for its submission. No form is shown here: the report is taken as submitted as it is, kept
// in memory (never sent), and its submission is announced on the next frame, after the game has added its listener.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UserReportingScript : MonoBehaviour
{
    public UnityEvent UserReportSubmitting = new UnityEvent();

    private readonly List<string> reports = new List<string>();

    public void CreateUserReport()
    {
        reports.Add("Report of frame " + Time.frameCount);
        StartCoroutine(Submit());
    }

    private IEnumerator Submit()
    {
        yield return null;
        UserReportSubmitting.Invoke();
    }
}
