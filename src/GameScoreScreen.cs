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
        GlobalSingletonBehaviour<AudioWrapper>.I.PlaySfx("exit-score");
        GlobalSingletonBehaviour<TransitionManager>.I.LoadMainScreen();
    }
}
