/*
 * Opens the URL field in the system browser when the WelmeraButton on the same object is clicked.
 * It also logs the link and sends an analytics store-opened event with it.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class WebLinkOpener : MonoBehaviour
{

    public string URL;

    void Start()
    {
        // Requires a WelmeraButton on the same GameObject.
        GetComponent<WelmeraButton>().onClicked.AddListener(Open);
    }

    void Open()
    {
        Debug.Log("Opening URL: " + URL);
        AnalyticsEvent.StoreOpened(StoreType.Soft, new System.Collections.Generic.Dictionary<string, object>{
                {"Link", URL}
            });
        Application.OpenURL(URL);
    }
}
