/*
 * Gathers the RectTransforms of this object's children named Layer0, Layer1 and so on during
 * Awake.
 */
using UnityEngine;

public class ActController : MonoBehaviour 
{
    RectTransform[] _layerRectTransform;

    void Awake()
    {
        _layerRectTransform = new RectTransform[transform.childCount];
        for(int i = 0; i < _layerRectTransform.Length; ++i)
            _layerRectTransform[i] = transform.Find("Layer" + i).GetComponent<RectTransform>();
    }
}
