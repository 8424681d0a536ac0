/*
 * Moves this object sideways every frame by a set fraction of a reference transform's x position.
 */
using UnityEngine;

public class BackgroundLayerController : MonoBehaviour {

    public float _moveAmount;
    public int _actIndex;

    public Transform _actCenterTransform;

    void Awake()
    {
        
    }

    void Update()
    {
        // The x position is scaled by _moveAmount, and y and z are pinned to zero each frame.
        transform.position = new Vector3(_actCenterTransform.position.x * _moveAmount, 0f, 0f);
    }
}
