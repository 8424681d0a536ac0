/*
 * Each frame, places a curtain from a stage anchor's x position and switches the menu's shown act
 * when the curtain's ActCenter child crosses world x = 0.
 */
using UnityEngine;

public class CurtainController : MonoBehaviour {

    Transform _actCenterTransform;
    public float _moveAmount;
    public int _actIndex;
    public RectTransform _stageAnchor;
    
    void Awake()
    {
        _actCenterTransform = transform.Find("ActCenter");
        
    }

    void Update()
    {
        // The anchor's x is scaled by 0.01 and by _moveAmount: anchor x 500 with _moveAmount 2
        // gives local x 10.
        transform.localPosition = new Vector3(_stageAnchor.anchoredPosition.x * 0.01f * _moveAmount, 0f, 0f);

        if(_actCenterTransform != null)
        {
            // If the menu shows an earlier act, crossing to the left of zero selects this act;
            // otherwise crossing to the right selects the previous act.
            if(MenuBackgroundController._sharedInstance._currActIndex < _actIndex)
            {
                if(_actCenterTransform.position.x < 0f)
                {
                    MenuBackgroundController._sharedInstance.SetActIndex(_actIndex);
                }
            }
            else
            {
                if(_actCenterTransform.position.x > 0f)
                {
                    MenuBackgroundController._sharedInstance.SetActIndex(_actIndex - 1);
                }
            }
        }
    }
}
