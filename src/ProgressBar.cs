using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fill of a score bar.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image fill;

    /// <summary>
    /// "value/max", as last filled.
    /// </summary>
    public string Shown { get; private set; }

    /// <summary>
    /// Fills the bar to value over max.
    /// </summary>
    public void RefreshUI(float value, float max)
    {
        Shown = value + "/" + max;
        fill.fillAmount = max == 0f ? 0f : value / max;
    }
}
