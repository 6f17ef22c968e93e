/*
 * Sends one custom analytics event, SurveyEvent with a test survey name, when the container
 * injects it.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class AnalyticsTest
{
    [Inject]
    private void Test()
    {
        AnalyticsEvent.Custom("SurveyEvent", new Dictionary<string, object> { { "SurveyName", "TestSurvey"  } });
    }
}
