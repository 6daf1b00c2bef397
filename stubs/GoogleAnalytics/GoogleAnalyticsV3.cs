// Stand-in for the Google Analytics plug-in (the analytics service is not rebuilt): it records each
// screen name logged, in order, instead of sending it.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public readonly List<string> LoggedScreens = new List<string>();

    public void LogScreen(string title)
    {
        LoggedScreens.Add(title);
        Debug.Log("Analytics screen: " + title);
    }
}
