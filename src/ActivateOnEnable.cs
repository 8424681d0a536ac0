/*
 * Runs the assigned tween's open-close animation once, after the first frame ends.
 */
using System.Collections;
using UnityEngine;

public class ActivateOnEnable : MonoBehaviour
{
    public EasyTween EasyTweenStart;

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        EasyTweenStart.OpenCloseObjectAnimation();
    }
}
