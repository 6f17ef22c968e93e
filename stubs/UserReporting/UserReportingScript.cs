// Stand-in for the Unity User Reporting SDK's UserReportingScript (the in-game bug report form): the game asks for a
// new report and listens for its submission. No form is shown here, so no report is filled in or submitted, and
// nothing is sent.
using UnityEngine;
using UnityEngine.Events;

public class UserReportingScript : MonoBehaviour
{
    public UnityEvent UserReportSubmitting = new UnityEvent();

    public void CreateUserReport()
    {
    }
}
