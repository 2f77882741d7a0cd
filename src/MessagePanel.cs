/*
 * Shows a message panel whose text and OK action are passed through static fields. Callers set
 * title, message, commit and OnOKClick before opening the window. OnEnable looks them up as
 * localization keys and opens both panels. OnDisable restores the defaults, so each message starts
 * from a clean state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using HGL;

public class MessagePanel : MonoBehaviour
{
    public static string title = string.Empty;
    public static string message = string.Empty;
    /// <summary>
    /// Localization key for the confirm button, restored after every use.
    /// </summary>
    public static string commit = "btn_ok";
    public static System.Action OnOKClick;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI commitText;
    public HGL_UGUIWindow backgroundPanel;
    public HGL_UGUIWindow windowPanel;

    private void OnEnable()
    {
        titleText.text = Localization.GetString(title);
        messageText.text = Localization.GetString(message);
        commitText.text = Localization.GetString(commit);
        backgroundPanel.Open(false, false, false, null, null);
        windowPanel.Open(false, false, false, null, null);
    }

    private void OnDisable()
    {
        // Clearing OnOKClick stops one message's action from firing for the next message.
        title = string.Empty;
        message = string.Empty;
        commit = "btn_ok";
        OnOKClick = null;
    }

    public void OnButtonOKClick()
    {
        // The action runs before the close animations start.
        if (OnOKClick != null) OnOKClick();
        backgroundPanel.Close(false, false, null, null, true);
        windowPanel.Close(false, false, null, () =>
        {
            // The window is closed from the callback handed to windowPanel.Close, not right after
            // the call.
            HGL_WindowManager.I.CloseWindow(null, null, "MessagePanel", true, false);
        }, true);
    }
}
