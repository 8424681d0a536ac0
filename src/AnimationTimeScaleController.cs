/*
 * Sets the playback speed of one named clip on this object's Animation component, once at start.
 */
using UnityEngine;

public class AnimationTimeScaleController : MonoBehaviour {

    public float _timeScale;
    public string _animationName;

	// Use this for initialization
	void Start () {
        gameObject.GetComponent<Animation>()[_animationName].speed = _timeScale;
	}
	
}
