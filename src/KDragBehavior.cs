/*
 * Lets the pointer drag a scene object at runtime, either by moving its transform directly or,
 * with Physics on, by steering its Rigidbody2D velocity toward the pointer. OnDrag records the
 * target and, without Physics, moves the object there. Update turns the start and end flags into
 * values that last one frame for the DraggingStarted and DraggingEnded conditions. FixedUpdate
 * applies the physics pull or, after release, eases velocity and spin to zero. A direct drag makes
 * the body kinematic with no gravity and restores both on release. BreakDrag suspends the pull
 * until the current drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KDragBehavior : KBehavior, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// clicked and clickReleased are set by the pointer callbacks. Update moves them into
    /// updateClicked and updateClickRelease and clears them, so each drag start or end reads as
    /// true from one Update to the next. pressed stays true for the whole drag.
    /// </summary>
    private bool clicked;
    private bool pressed;
    private bool clickReleased;
    private bool updateClicked;
    private bool updateClickRelease;
    /// <summary>
    /// Set by BreakDrag and cleared only by OnEndDrag, so a broken drag stays inert until the
    /// pointer is released.
    /// </summary>
    private bool breakDrag;

    private Vector3 worldPoint;
    /// <summary>
    /// SmoothDamp smooth time in seconds for the slowdown after release. The three Vol fields hold
    /// SmoothDamp's running velocity state for x, y and spin.
    /// </summary>
    private float deacceleration = 1;
    private float deaccelerationVolx, deaccelerationVoly, deaccelerationVolz;

    /// <summary>
    /// Body settings saved when a non-physics drag starts and restored when it ends.
    /// </summary>
    float lastGravityScale;
    bool lastisKinematic;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorName = "Drag";
        behaviorClassName = "KDragBehavior";
        version = new int[3] { 2, 0, 0 };

        AddCategoryIcon(behaviorName, "Behaviors/b_drag.png");

        AddProperty("Active", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_active",
            true
        ));

        AddAction("SetActive", new KProperty(
    KProperty.KPropertyGUI.Bool,
    behaviorName,
    "lbl_dsp_set_active",
    true
));

        AddCondition("IsActive", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_active",
            null
       ));

        AddProperty("Physics", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_physics",
            false
        ));

        AddAction("SetPhysics", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_set_physics",
            false
        ));

        AddCondition("IsPhysics", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_physics",
            null
        ));

        AddAction("BreakDrag", new KProperty(
            KProperty.KPropertyGUI.None,
            behaviorName,
            "lbl_dsp_break_drag",
            null
        ));

        AddCondition("DraggingStarted", new KProperty(
            KProperty.KPropertyGUI.None,
            behaviorName,
            "lbl_dsp_drag_start",
            null
        ));

        AddCondition("DraggingEnded", new KProperty(
            KProperty.KPropertyGUI.None,
            behaviorName,
            "lbl_dsp_drag_end",
            null
        ));

        AddCondition("IsDragging", new KProperty(
            KProperty.KPropertyGUI.None,
            behaviorName,
            "lbl_dsp_is_drag",
            null
        ));
    }



    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            // On stop, clears the easing state and aims the target at the current position, so a
            // later physics run does not pull toward an old point.
            deaccelerationVolx = deaccelerationVoly = deaccelerationVolz = 0;
            worldPoint = gameObject.transform.position;
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        if (propertyName == "Physics")
        {
            physicsEnabled = (bool)GetProperty("Physics").value;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        bool activeVal = (bool)GetProperty("Active").value;
        if (behaviorRunning && activeVal && !breakDrag)
        {
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Keeps the object's own depth, so only x and y follow the pointer.
            worldPos.z = transform.position.z;
            worldPoint = worldPos;

            bool isPhysics = (bool)GetProperty("Physics").value;
            if (!isPhysics)
            {
                // With Physics on, only worldPoint is stored here and FixedUpdate moves the body
                // toward it.
                transform.position = worldPos;
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (behaviorRunning)
        {
            bool isPhysics = (bool)GetProperty("Physics").value;
            clicked = true;
            pressed = true;
            if (!isPhysics)
            {
                // Saves gravity and kinematic state, then zeroes gravity and makes the body
                // kinematic so it neither falls nor gets pushed while its transform is set
                // directly. The object must carry a Rigidbody2D.
                lastGravityScale = gameObject.GetComponent<Rigidbody2D>().gravityScale;
                lastisKinematic = gameObject.GetComponent<Rigidbody2D>().isKinematic;
                GetComponent<Rigidbody2D>().gravityScale = 0;
                GetComponent<Rigidbody2D>().isKinematic = true;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        pressed = false;
        clickReleased = true;
        // Ending the drag clears breakDrag, so the next drag works again.
        breakDrag = false;
        bool isPhysics = (bool)GetProperty("Physics").value;
        if (!isPhysics && behaviorRunning)
        {
            GetComponent<Rigidbody2D>().gravityScale = lastGravityScale;
            GetComponent<Rigidbody2D>().isKinematic = lastisKinematic;
        }
    }
    void OnDisable()
    {
        // Clears every flag so no start, end or dragging condition is left true while the object
        // is disabled.
        clicked = updateClicked = false;
        clickReleased = updateClickRelease = false;
        pressed = false;
    }

    void Update()
    {
        // The one-frame flags are cleared first, so each lasts only until the following Update.
        updateClickRelease = updateClicked = false;
        if (clicked)
        {
            updateClicked = true;
            clicked = false;
        }
        if (clickReleased)
        {
            updateClickRelease = true;
            clickReleased = false;
        }
    }

    void FixedUpdate()
    {
        bool isPhysics = (bool)GetProperty("Physics").value;
        if (behaviorRunning && isPhysics)
        {
            bool activeVal = (bool)GetProperty("Active").value;
            if (pressed && activeVal && !breakDrag)
            {
                // Velocity is proportional to the gap. With fixedDeltaTime 0.02 the factor is 10,
                // so a target 0.5 units away gives 5 units per second, shrinking as the body
                // closes in.
                GetComponent<Rigidbody2D>().velocity = (worldPoint - gameObject.transform.position) * 500 * Time.fixedDeltaTime;
            }
            else
            {
                // A body already at rest resets the SmoothDamp state, so earlier easing speed does
                // not carry into the next release.
                if (GetComponent<Rigidbody2D>().velocity == Vector2.zero)
                {
                    deaccelerationVolx = deaccelerationVoly = deaccelerationVolz = 0;
                }
                Vector2 newVel = GetComponent<Rigidbody2D>().velocity;
                // Eases x, y and angular velocity toward zero with a smooth time of deacceleration
                // (1 second).
                newVel.x = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.x, 0f, ref deaccelerationVolx, deacceleration);
                newVel.y = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().velocity.y, 0f, ref deaccelerationVoly, deacceleration);
                GetComponent<Rigidbody2D>().velocity = newVel;

                float newRotVel = Mathf.SmoothDamp(GetComponent<Rigidbody2D>().angularVelocity, 0f, ref deaccelerationVolz, deacceleration);
                GetComponent<Rigidbody2D>().angularVelocity = newRotVel;
            }
        }
    }

    public bool DraggingStarted()
    {
        bool temp = true;
        return updateClicked == temp;
    }

    public bool IsDragging()
    {
        bool temp = true;
        return pressed == temp;
    }

    public bool DraggingEnded()
    {
        bool temp = true;
        return updateClickRelease == temp;
    }

    public void SetActive(bool b)
    {
        SetProperty("Active", b);
    }
    public void SetPhysics(bool b)
    {
        SetProperty("Physics", b);
    }
    /// <summary>
    /// pressed stays true, so IsDragging still reports true while the drag is broken.
    /// </summary>
    public void BreakDrag()
    {
        breakDrag = true;
    }
    /// <summary>
    /// Compares the Active property with the argument, so IsActive(false) is true when dragging is
    /// switched off.
    /// </summary>
    public bool IsActive(bool b)
    {
        return (bool)GetProperty("Active").value == b;
    }
    public bool IsPhysics(bool b)
    {
        return (bool)GetProperty("Physics").value == b;
    }
}
