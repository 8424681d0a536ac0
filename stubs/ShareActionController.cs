// Stand-in for ShareActionController, the studio's native share sheet plugin: a plain stand-in, not the real library; the share sheet is printed.
using UnityEngine;

public class ShareActionController
{
    public static void ShareAction(string title, string url)
    {
        Debug.Log("[share] " + title + " " + url);
    }
}
