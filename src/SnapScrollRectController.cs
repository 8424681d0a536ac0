/*
 * Routes drags on a stage page either to the page's own vertical ScrollRect or to horizontal
 * paging on the shared StageUIController. At drag start the larger axis of the first pointer delta
 * picks the mode, and the ScrollRect is disabled for horizontal drags so only MoveStageUI and
 * CheckSnap move the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SnapScrollRectController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	private ScrollRect _scrollRect;
	private bool _isVerticalScroll;
    private float _oldScrollPos;

	void Awake ()
	{
		_scrollRect = GetComponent<ScrollRect>();

        _scrollRect.onValueChanged.AddListener((normalizedPos) =>
        {
            // A falling normalized y means the content moved toward the bottom, so rows are
            // recycled downward (isScrollUp false); an unchanged value triggers nothing.
            if(normalizedPos.y < _oldScrollPos)
            {
                Debug.Log("Scroll Value : " + (normalizedPos.y - _oldScrollPos));
                GetComponent<StagePageUIController>().UpdateScrollItem(false);
            }
            else if(normalizedPos.y > _oldScrollPos)
            {
                Debug.Log("Scroll Value : " + (normalizedPos.y - _oldScrollPos));
                GetComponent<StagePageUIController>().UpdateScrollItem(true);
            }
            _oldScrollPos = normalizedPos.y;
        });
	}
    public void OnBeginDrag(PointerEventData eventData)
	{
		StageUIController._sharedInstance.StopSnap();

		_isVerticalScroll = Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y);

		// A locked pack forces horizontal mode, so its page can be swiped but never scrolled.
		if(transform.FindChild("PACK_LOCKED").gameObject.activeSelf)
		{
			_isVerticalScroll = false;
		}

		_scrollRect.enabled = _isVerticalScroll;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if(!_isVerticalScroll)
		{
			StageUIController._sharedInstance.CheckSnap(eventData.delta.x);
		}
	}

    public void OnDrag(PointerEventData eventData)
    {
        if (!_isVerticalScroll)
        {
            StageUIController._sharedInstance.MoveStageUI(eventData.delta.x);
        }
    }
}
