/*
 * Steps through a slide show with matching indicator images. Each enable returns to slide zero
 * with only Continue visible. Continue advances one slide, and on the last slide it swaps itself
 * for Close. Close runs the OnClose callback if one is set, otherwise it returns to the menu
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HowItWorksScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject[] slides;

    private int currentSlide = 0;

    [SerializeField]
    private GameObject buttonClose;

    [SerializeField]
    private GameObject buttonContinue;

    [SerializeField]
    private Image[] toggleImages;

    [SerializeField]
    private Sprite toggleFillSprite;

    [SerializeField]
    private Sprite toggleEmptySprite;

    public Action OnClose = null;

    private void OnEnable()
    {
        SelectSlide();
        buttonContinue.gameObject.SetActive(true);
        buttonClose.gameObject.SetActive(false);
    }

    /// <summary>
    /// Slides and toggleImages share one index, so toggleImages needs at least as many entries as
    /// slides.
    /// </summary>
    private void SelectSlide(int index = 0)
    {
        currentSlide = index;

        for (int i = 0; i < slides.Length; i++)
        {
            slides[i].gameObject.SetActive(i.Equals(index));
            toggleImages[i].sprite = i.Equals(index) ? toggleFillSprite : toggleEmptySprite;
        }
    }


    public void OnButtonCloseClicked()
    {
        AudioWrapper.I.PlaySfx("how-next");
        // A set callback replaces the default navigation completely, so the caller must close this
        // window itself.
        if (OnClose != null)
        {
            OnClose();
        }
        else
        {
            HGL.HGL_WindowManager.I.CloseWindow(null, null, "HowItWorksScreen", true, false);

            HGL.HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true, false, false);
        }
    }


    public void OnButtonContinueClicked()
    {
        AudioWrapper.I.PlaySfx("how-next");
        SelectSlide(currentSlide + 1);
        // With 3 slides, Continue from 0 selects 1, and 2 < 3 keeps Continue. From 1 it selects 2,
        // and 3 >= 3 shows Close.
        if (currentSlide + 1 >= slides.Length)
        {
            buttonContinue.gameObject.SetActive(false);
            buttonClose.gameObject.SetActive(true);
        }

    }
}
