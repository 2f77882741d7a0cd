/*
 * Samples keyboard and mouse keys each frame and answers condition queries about them, along with
 * scroll, joystick axis and joystick button checks. RuntimeToggledLogic must run first: it fetches
 * the keys the event system uses and the first connected joystick's name, and until then Update
 * returns early. Update fills three lists with held, just-pressed and just-released keys, which
 * the key and click queries search, while the scroll and joystick queries read Input directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class KInputBehavior : KBehavior
{
    /// <summary>
    /// Rebuilt every frame in Update from keyCodesToCheck, so only keys in that list can be
    /// reported.
    /// </summary>
    private List<KeyCode> keysPressed;
    private List<KeyCode> keysPressedDown;
    private List<KeyCode> keysPressedUp;
    /// <summary>
    /// Fetched in RuntimeToggledLogic. When it is null or empty, Update skips sampling and the
    /// lists keep their last contents.
    /// </summary>
    private List<KeyCode> keyCodesToCheck;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.ObjectBase;

        behaviorName = "Input";
        behaviorClassName = "KInputBehavior";
        version = new int[] { 2, 0, 0 };

        AddCategoryIcon("Keyboard", "Behaviors/b_rotate.png");
        AddCategoryIcon("Mouse", "Behaviors/b_rotate.png");

        //initialize our key code lists
        keysPressed = new List<KeyCode>();
        keysPressedDown = new List<KeyCode>();
        keysPressedUp = new List<KeyCode>();
    }

    private string[] joysticks;
    private string activeJoystick;
    /// <summary>
    /// Axis values must go past ±0.01 to count, so 0.005 reads as centred.
    /// </summary>
    private float deadZone = 0.01f;
    /// <summary>
    /// Each entry is matched case-insensitively as a substring of the active joystick's name, and
    /// the first match also supplies the input button suffix.
    /// </summary>
    List<string> supportedJoysticks = new List<string>(4) { "Xbox 360", "Xbox One", "PLAYSTATION(R)3", "PLAYSTATION(R)4" };

    protected override void RuntimeToggledLogic()
    {
        keyCodesToCheck = KEventManager.GetInstance().EventKeys();
        joysticks = Input.GetJoystickNames();
        if(joysticks != null && joysticks.Length > 0)
        {
            // Only the first reported joystick is used for button checks.
            activeJoystick = joysticks[0];
        }
        else
        {
            activeJoystick = string.Empty;
        }
    }

    private void Update()
    {
        if (!behaviorRunning)
        {
            return;
        }

        //get out early if we don't have any keycodes
        if (keyCodesToCheck == null || keyCodesToCheck.Count == 0)
        {
            return;
        }

        //clear all our key lists
        keysPressed.Clear();
        keysPressedDown.Clear();
        keysPressedUp.Clear();

        //if we have some keycodes then we want to check to see if they were pressed this frame
        foreach (KeyCode keyCode in keyCodesToCheck)
        {
            // A key can appear in more than one list in the same frame, for example both held and
            // just pressed.
            if (Input.GetKey(keyCode))
            {
                keysPressed.Add(keyCode);
            }
            if (Input.GetKeyDown(keyCode))
            {
                keysPressedDown.Add(keyCode);
            }
            if (Input.GetKeyUp(keyCode))
            {
                keysPressedUp.Add(keyCode);
            }
        }
    }

    private bool TestForInput(KeyCode key, List<KeyCode> keys)
    {
        foreach (KeyCode testKey in keys)
        {
            if (testKey == key)
            {
                return true;
            }
        }
        return false;
    }

    public bool KeyPressed(KeyCode key)
    {
        return TestForInput(key, keysPressed);
    }

    public bool KeyDown(KeyCode key)
    {
        return TestForInput(key, keysPressedDown);
    }

    public bool KeyUp(KeyCode key)
    {
        return TestForInput(key, keysPressedUp);
    }

    /// <summary>
    /// Mouse queries search the same lists as keys, so a mouse KeyCode registers only if it is
    /// among the event keys.
    /// </summary>
    public bool Clicked(KeyCode key)
    {
        return TestForInput(key, keysPressed);
    }

    public bool ClickDown(KeyCode key)
    {
        return TestForInput(key, keysPressedDown);
    }

    public bool ClickUp(KeyCode key)
    {
        return TestForInput(key, keysPressedUp);
    }

    /// <summary>
    /// The scroll axis must exceed the sensitivity; a value equal to it does not count.
    /// </summary>
    public bool ScrollUp(float sensitivity)
    {
        if (Input.GetAxis("Mouse ScrollWheel") > sensitivity)
        {
            return true;
        }
        return false;
    }

    public bool ScrollDown(float sensitivity)
    {
        if (Input.GetAxis("Mouse ScrollWheel") < -sensitivity)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the four exact direction strings are recognised, and anything else returns false. The
    /// HorizontalAxis and VerticalAxis input axes are compared against the dead zone.
    /// </summary>
    public bool JoyAxis(string dir)
    {
        if(dir.Equals("Horizontal Positive"))
        {
            return (Input.GetAxis("HorizontalAxis") > deadZone);
        }
        else if (dir.Equals("Horizontal Negative"))
        {
            return (Input.GetAxis("HorizontalAxis") < -deadZone);
        }
        else if (dir.Equals("Vertical Positive"))
        {
            return (Input.GetAxis("VerticalAxis") > deadZone);
        }
        else if (dir.Equals("Vertical Negative"))
        {
            return (Input.GetAxis("VerticalAxis") < -deadZone);
        }

        return false;
    }

    /// <summary>
    /// The button name is built by appending the joystick name without spaces, so button "A" on an
    /// "Xbox One" pad reads "AXboxOne". Missing or unmatched pads give false.
    /// </summary>
    public bool JoyPressed(string button)
    {
        if (!string.IsNullOrEmpty(activeJoystick))
        {
            for (int i = 0; i < supportedJoysticks.Count; i++)
            {
                if (activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
                {
                    string buttonName = button + supportedJoysticks[i].Replace(" ", string.Empty);
                    return Input.GetButton(buttonName);
                }
            }
        }

        return false;
    }

    public bool JoyDown(string button)
    {
        if (!string.IsNullOrEmpty(activeJoystick))
        {
            for (int i = 0; i < supportedJoysticks.Count; i++)
            {
                if (activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
                {
                    string buttonName = button + supportedJoysticks[i].Replace(" ", string.Empty);
                    return Input.GetButtonDown(buttonName);
                }
            }
        }

        return false;
    }

    public bool JoyUp(string button)
    {
        if (!string.IsNullOrEmpty(activeJoystick))
        {
            for (int i = 0; i < supportedJoysticks.Count; i++)
            {
                if (activeJoystick.ToUpper().Contains(supportedJoysticks[i].ToUpper()))
                {
                    string buttonName = button + supportedJoysticks[i].Replace(" ", string.Empty);
                    return Input.GetButtonUp(buttonName);
                }
            }
        }

        return false;
    }
}
