// Stand-in for NAnalytics, the studio's analytics client: a plain stand-in, not the real library; events are printed, nothing is sent.
using UnityEngine;

public class NAnalytics
{
    private static NAnalytics _sharedInstance;

    public static NAnalytics GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new NAnalytics();
        }
        return _sharedInstance;
    }

    // Nothing is sent, so the server address and app key are not kept.
    public void SetConnectURL(string url)
    {
    }

    public void SetAppKey(string appKey)
    {
    }

    /// <summary>Prints the event and its parameters.</summary>
    public void Set(string eventName, MinimalJson.JsonObject parameters)
    {
        Debug.Log("[analytics] " + eventName + " " + parameters);
    }
}
