/*
 * Shows a score as plain number text and, when exit is pressed, plays a sound and loads the main
 * screen.
 */
using UnityEngine;
using TMPro;

public class GameScoreScreen : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI scoreText;

    public void Init(float value)
    {
        scoreText.text = value.ToString();
    }

    public void OnButtonExitClicked()
    {
        AudioWrapper.I.PlaySfx("exit-score");
        TransitionManager.I.LoadMainScreen();
    }
}
