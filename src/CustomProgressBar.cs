/*
 * Animates a UI fill image toward a target _value that other code writes. Awake requires a
 * "Bar_Full" child, picks up optional "Text" and "Bar_SubFull" children, and starts the bar empty.
 * Each FixedUpdate raises the fill by 0.01 toward the target and snaps to it when one more step
 * would reach it or reach 1. Once the target is at least 1 and has been reached, it is clamped to
 * 1 and the sub-full image is shown. A target below the current fill is applied at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CustomProgressBar : MonoBehaviour
{
    public delegate void VoidCallback();
    Image _imageFull;
    Image _imagePrevFull;
    Text _percentText;

    public float _maxValue;

    public float _value; //실질적으로 채워지는 값

    public CustomProgressBar.VoidCallback _repeatEndCallback;


    // Use this for initialization
    void Awake()
    {
        _imageFull = transform.FindChild("Bar_Full").GetComponent<Image>();

        if (transform.FindChild("Text") != null)
        {
            _percentText = transform.FindChild("Text").GetComponent<Text>();
        }

        if (transform.FindChild("Bar_SubFull") != null)
        {
            _imagePrevFull = transform.FindChild("Bar_SubFull").GetComponent<Image>();
        }

        // Width of the full bar at Awake; the fill itself works in fillAmount units from 0 to 1,
        // not in this width.
        _maxValue = _imageFull.rectTransform.rect.width;
        _imageFull.fillAmount = 0;
        _value = 0;
    }

    public void SetText(string text)
    {
        if (_percentText != null)
        {
            _percentText.text = text ;
        }
    }

    public void OnFullEffect (bool isOn)
    {
        if (_imagePrevFull != null)
        {
            _imagePrevFull.enabled = isOn;
        }
    }

    void FixedUpdate()
    {
        // Example: fill 0.93 with target 0.95 steps to 0.94, and on the next tick 0.95 meets the
        // target, so the fill is set to exactly 0.95.
        if (_imageFull.fillAmount < _value)
        {
            float nextFill = _imageFull.fillAmount + 0.01f;
            // The image's fill stops at 1, so a target above 1 is reached once the fill gets there.
            if (nextFill >= _value || nextFill >= 1)
            {
                _imageFull.fillAmount = _value;
                // A target above 1, such as 1.2 from 24 gauge steps, is clamped to 1 here so later
                // ticks compare against a full bar.
                if (_value >= 1)
                {
                    OnFullEffect(true);
                    _value = 1;
                }
            }
            else
            {
                _imageFull.fillAmount += 0.01f;
            }

            return;
        }

        // Lowering is not animated: after a reset to 0, the fill drops to empty on the next tick.
        if (_imageFull.fillAmount > _value)
        {
            _imageFull.fillAmount = _value;
        }
    }
    
    //Color
    IEnumerator GlowAnimation()
    {
        Image glowImage = _imagePrevFull.transform.FindChild("GlowImage").GetComponent<Image>();
        glowImage.enabled = true;
        EasyTween easyTween = glowImage.GetComponent<EasyTween>();
        easyTween.SetAnimatioDuration(0.8f);
        easyTween.ChangeSetState(false);
        easyTween.SetFade();
        easyTween.OpenCloseObjectAnimation();

        yield return new WaitForSeconds(0.8f);

        easyTween.SetAnimatioDuration(0.6f);
        easyTween.ChangeSetState(true);
        easyTween.SetFade();
        easyTween.OpenCloseObjectAnimation();

        yield return new WaitForSeconds(0.6f);

        // Each fade-in and fade-out pair starts the coroutine again, so it loops until the
        // component stops its coroutines.
        yield return StartCoroutine(GlowAnimation());
    }
}
