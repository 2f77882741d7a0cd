/*
 * On the first launch only, shows the how-it-works panel and opens the main screen once it closes;
 * otherwise opens the main screen at once.
 */
using UnityEngine;

public class MainSceneInit : MonoBehaviour
{
    [SerializeField]
    private MainScreen mainScreen;

    [SerializeField]
    private HowItWorksScreen howItWorksPanel;

    private void Awake()
    {

        if(UserData.I.FirstLaunch)
        {
            // Saved before the panel shows, so it appears only once.
            UserData.I.FirstLaunch = false;
            UserData.I.Save();

            howItWorksPanel.gameObject.SetActive(true);

            howItWorksPanel.gameObject.GetComponent<HowItWorksScreen>().OnClose = () =>
            {
                howItWorksPanel.gameObject.SetActive(false);
                mainScreen.gameObject.SetActive(true);
            };
        }
        else
        {
            mainScreen.gameObject.SetActive(true);
        }
    }
}
