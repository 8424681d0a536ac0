/*
 * Lays out a UI line and its sibling "SubLine" so that each spans a signed distance along either
 * the X or the Y axis. Init must run first: it finds the sibling, hides both, and stores the
 * line's starting local position and size. SetValues sizes the main line and hides the sub line.
 * SetSubLineValues sizes only the sub line and shows both. Reset puts the starting geometry back
 * on both and hides them. Each show call also makes both images opaque again.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawLine :MonoBehaviour
{
    private RectTransform rectTransform;
    private RectTransform rectSubTransform;
    private GameObject subLine;
    private GameObject _Canvas;
    private GameObject objects;
    private Vector2 _position;
    private Vector2 _size;

    public float deltaValue;
    public float posX;
    public float posY;
    public float width;
    public float height;
    public bool _isDirX;
    public bool _isDirY;

	public void Init ()
    {
        _Canvas = GameObject.Find("Canvas1");
        objects = GameObject.Find("BlockGroup");
        // The sibling must exist under the same parent; without it this dereference throws and
        // Init stops partway.
        subLine = transform.parent.FindChild("SubLine").gameObject;
        subLine.SetActive(false);
        rectTransform = GetComponent<RectTransform>();
        rectSubTransform = subLine.GetComponent<RectTransform>();
        gameObject.SetActive(false);
        // These cached values are the fallback geometry for the axis that is not being stretched,
        // and the target of Reset.
        _position = rectTransform.localPosition;
        _size = rectTransform.sizeDelta;
    }

    public void SetValues(float delta,bool isDirX,bool isDirY)
    {
        deltaValue = delta;
        // The length grows by 30 away from zero, and the center moves back by 15. Example: delta
        // 100 becomes 130 with position 65 - 15 = 50, and delta -100 gives -50 with width 130. A
        // delta of 0 becomes 30 wide and centered at 0.
        deltaValue = deltaValue < 0 ? deltaValue - 30 : deltaValue + 30;
        float centerOffset = deltaValue < 0 ? 15 : -15;

        if (isDirX)
        {
            // Only the stretched axis is computed from delta; the other axis keeps the cached
            // position and size.
            posX = (deltaValue) * 0.5f + centerOffset;
            width = Mathf.Abs(deltaValue);
            posY = _position.y;
            height = _size.y;
        }
        else
        {
            posY = deltaValue * 0.5f + centerOffset;
            height = Mathf.Abs(deltaValue);
            posX = _position.x;
            width = _size.x;
        }

        _isDirX = isDirX;
        _isDirY = isDirY;

        rectTransform.localPosition = new Vector3(posX, posY);
        rectTransform.sizeDelta = new Vector2(width, height);

        subLine.SetActive(false);
        gameObject.SetActive(true);

        AlphaReset();
    }

    public void SetSubLineValues(float delta,bool isDirX)
    {
        // Same extension and centering as SetValues, but the public posX, posY, width and height
        // fields are left unchanged.
        delta = delta < 0 ? delta - 30 : delta + 30;
        float estX, estY, estWidth, estHeight;
        float centerOffset = delta < 0 ? 15 : -15;

        if(isDirX)
        {
            estX = delta / 2 + centerOffset;
            estWidth = Mathf.Abs(delta);
            estY = _position.y;
            estHeight = _size.y;
        }
        else
        {
            estY = delta / 2 + centerOffset;
            estHeight = Mathf.Abs(delta);
            estX = _position.x;
            estWidth = _size.x;
        }

        rectSubTransform.localPosition = new Vector3(estX, estY);
        rectSubTransform.sizeDelta = new Vector2(estWidth, estHeight);

        subLine.SetActive(true);
        // The main line is shown as well, with whatever geometry it already had.
        gameObject.SetActive(true);
        AlphaReset();
    }

    private void AlphaReset()
    {
        var renderer = gameObject.GetComponent<Image>();
        // Color channels run from 0 to 1, so adding 255 to alpha lifts any faded alpha to at least
        // full opacity.
        renderer.color = renderer.color + new Color(0, 0, 0, 255);
        var subRenderer = subLine.GetComponent<Image>();
        subRenderer.color = subRenderer.color + new Color(0, 0, 0, 255);
    }

    public void Reset()
    {
        posY = _position.y;
        height = _size.y;
        posX = _position.x;
        width = _size.x;
        rectTransform.localPosition = new Vector3(posX, posY);
        rectTransform.sizeDelta = new Vector2(width, height);
        // The sub line gets the main line's starting geometry, not a separate one of its own.
        rectSubTransform.localPosition = new Vector3(posX, posY);
        rectSubTransform.sizeDelta = new Vector2(width, height);
        _isDirX = false;
        _isDirY = false;
        subLine.SetActive(false);
        gameObject.SetActive(false);
    }
}
