// Plain stand-in for the EasyTween UI tween component, not the real asset: it moves the object's
// anchored position and fades its Graphic over the set duration, then, when it closes with
// EndTweenClose.DEACTIVATE, switches the object off.
using UnityEngine;
using UnityEngine.UI;

public class UITween
{
	public class AnimationParts
	{
		public enum EndTweenClose { DEACTIVATE, NOTHING }

		public EndTweenClose EndState = EndTweenClose.NOTHING;
	}
}

public class EasyTween : MonoBehaviour
{
	public UITween.AnimationParts animationParts = new UITween.AnimationParts();

	float _duration = 0.5f;
	bool _isOpen;
	bool _hasPosition;
	bool _isFade;
	Vector2 _startPosition;
	Vector2 _endPosition;
	float _elapsed = -1f;
	bool _isClosing;

	public void SetAnimatioDuration(float duration)
	{
		_duration = duration;
	}

	// true: the object counts as open, so the next animation closes it.
	public void ChangeSetState(bool opened)
	{
		_isOpen = opened;
	}

	public void SetFade()
	{
		_isFade = true;
	}

	// Opening moves from the start to the end position; closing moves back from end to start.
	public void SetAnimationPosition(Vector2 startAnchoredPosition, Vector2 endAnchoredPosition, AnimationCurve entryCurve = null, AnimationCurve exitCurve = null)
	{
		_hasPosition = true;
		_startPosition = startAnchoredPosition;
		_endPosition = endAnchoredPosition;
	}

	public void OpenCloseObjectAnimation()
	{
		_isClosing = _isOpen;
		_isOpen = !_isOpen;
		_elapsed = 0f;
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
		Apply(0f);
	}

	void Update()
	{
		if (_elapsed < 0f)
			return;
		_elapsed += Time.deltaTime;
		float t = _duration <= 0f ? 1f : Mathf.Clamp01(_elapsed / _duration);
		Apply(t);
		if (t < 1f)
			return;
		_elapsed = -1f;
		if (_isClosing && animationParts.EndState == UITween.AnimationParts.EndTweenClose.DEACTIVATE)
			gameObject.SetActive(false);
	}

	void Apply(float t)
	{
		float progress = _isClosing ? 1f - t : t;
		if (_hasPosition)
			((RectTransform)transform).anchoredPosition = Vector2.Lerp(_startPosition, _endPosition, progress);
		if (_isFade)
		{
			Graphic graphic = GetComponent<Graphic>();
			if (graphic != null)
			{
				Color color = graphic.color;
				color.a = progress;
				graphic.color = color;
			}
		}
	}
}
