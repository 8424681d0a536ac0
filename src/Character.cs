/*
 * Counts skill gauge steps toward 20 and passes the ratio to a CustomProgressBar that Awake adds
 * to this object, which then animates the fill. Raising the gauge and activating the skill are
 * both ignored while the stage is in bonus time. The full check reads the bar's target value, so
 * it can report full before the fill animation gets there. Reset and ResetSkill clear the same
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    private CustomProgressBar _gaugeBar;
    public PublicEnums.BLOCKTYPE blockType;
    private int _gaugeSkillCount;
    public bool isActiveSkill;
    private const int MAXSKILLCOUNT = 20;

    private GameObject _gatheringFx;

    void Awake()
    {
        _gaugeBar = gameObject.AddComponent<CustomProgressBar>();

        if (transform.FindChild("fx_gathering") != null)
        {
            _gatheringFx = transform.FindChild("fx_gathering").gameObject;
        }
        isActiveSkill = false;
        blockType = PublicEnums.BLOCKTYPE.Empty;
    }

    public void IncreaseSkillGauge()
    {
        if (StageManager.GetInstance().GetState() != PublicEnums.STAGESTATE.BonusTime)
        {
            _gaugeSkillCount++;

            if(_gatheringFx != null)
            {
                // The gathering effect restarts, by turning its object off and on, only once its
                // particles have died out and while the count is at most 20.
                if(!_gatheringFx.GetComponent<ParticleSystem>().IsAlive() && (float)_gaugeSkillCount/MAXSKILLCOUNT <= 1)
                {
                    _gatheringFx.SetActive(false);
                    _gatheringFx.SetActive(true);
                }
            }

            if (_gaugeSkillCount == 1)
            {
                // The first step gets an extra 0.025, so 1/20 gives 0.075, while a count of 2
                // gives a plain 0.1. The count has no cap, so the value passes 1 after 20, and the
                // bar clamps it back to 1 once the fill reaches it.
                _gaugeBar._value = ((float)_gaugeSkillCount)/MAXSKILLCOUNT + 0.025f;
            }
            else
            {
                _gaugeBar._value = (float)_gaugeSkillCount/MAXSKILLCOUNT;
            }
        }
    }

    public bool IsMaxGuage()
    {
        if (_gaugeBar._value >= 1)
        {
            return true;
        }
        return false;
    }

    public void Reset()
    {
        _gaugeSkillCount = 0;
        _gaugeBar._value = 0;
        isActiveSkill = false;
        blockType = PublicEnums.BLOCKTYPE.Empty;
        _gaugeBar.OnFullEffect(false);
    }

    public void ResetSkill()
    {
        _gaugeSkillCount = 0;
        _gaugeBar._value = 0;
        isActiveSkill = false;
        blockType = PublicEnums.BLOCKTYPE.Empty;
        _gaugeBar.OnFullEffect(false);
    }

    public void ActiveSkill()
    {
        if (StageManager.GetInstance().GetState() != PublicEnums.STAGESTATE.BonusTime)
        {
            isActiveSkill = true;
            _gaugeBar.OnFullEffect(true);
            StartCoroutine(BoardController.GetInstance().OnSkillEffect(PublicEnums.BLOCKTYPE.Empty));
        }

    }
}
