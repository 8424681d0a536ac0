/*
 * Eases a RectTransform's anchored position back to a target x, with y at 0, using a coroutine,
 * and exposes the instance as _sharedInstance. ReturnMotionFocusAnchor starts the motion only when
 * no motion is running, and StopSpring halts it wherever it is.
 */
using UnityEngine;
using System.Collections;

public class FocusAnchorController : MonoBehaviour {

    public static FocusAnchorController _sharedInstance;

    public RectTransform _rectTransform;
    bool _isSpring;
	// Use this for initialization
	void Awake () {
        // Points to the most recently awakened instance; OnDestroy clears it so callers see null
        // afterwards.
        _sharedInstance = GetComponent<FocusAnchorController>();
        _rectTransform = gameObject.GetComponent<RectTransform>();
	}

    void OnDestroy()
    {
        _sharedInstance = null;
    }

    public void ReturnMotionFocusAnchor(float destX)
    {
        // _isSpring stops a second coroutine from starting while one runs. A new target passed
        // during a motion is ignored.
        if(!_isSpring)
        {
            _isSpring = true;
            // Started by name so that StopCoroutine with the same name in StopSpring can find it.
            StartCoroutine("ReturnMotionCoroutine", destX);
        }
    }

    IEnumerator ReturnMotionCoroutine(object val)
    {
        float destX = (float)val;
        Vector2 destPos = new Vector2(destX, 0f);
        
        while(_isSpring)
        {
            // Each frame closes a fraction deltaTime * 5 of the remaining gap: at 60 fps that is
            // about 0.083, or roughly 8 percent, so the approach slows as it nears the target.
            _rectTransform.anchoredPosition = Vector2.Lerp(_rectTransform.anchoredPosition, destPos, Time.deltaTime * 5 );
            // Lerp alone never reaches the target exactly, so within 0.01 the position snaps to it
            // and the loop ends.
            if(Mathf.Abs(destX - _rectTransform.anchoredPosition.x) < 0.01f)
            {
                _rectTransform.anchoredPosition = destPos;
                _isSpring = false;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Ends the running coroutine at once without snapping to the target.
    /// </summary>
    public void StopSpring()
    {
        _isSpring = false;
        StopCoroutine("ReturnMotionCoroutine");
    }

	// Update is called once per frame
	void Update () {
	}
}
