/*
 * Lazily created singleton: GetInstance builds a new GameObject carrying this component on the
 * first call, and again after the old one is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComboBarController : MonoBehaviour
{
    static ComboBarController _sharedInstance;

    int targetComboCount;

    int curComboCount;

    Image[] leftBar = new Image[2];
    Image[] rightBar = new Image[2];
    Image[] topBar = new Image[2];
    Image[] bottomBar = new Image[2];

    public static ComboBarController GetInstance()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new GameObject("ComboBarController").AddComponent<ComboBarController>();
        }
        return _sharedInstance;
    }

    void OnDestroy()
    {
        // Clearing the static reference makes the next GetInstance call create a fresh object
        // instead of returning a destroyed one.
        _sharedInstance = null;
    }

    public void Init()
    {
    }

    public void UpdateCombo()
    {
    }

    public void ResetCombo(bool isTenCombo)
    {
    }

    void FixedUpdate()
    {
    }
}
