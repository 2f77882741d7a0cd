/*
 * Drives an object's Rigidbody2D from editable properties and from actions fired by an event
 * system. BehaviorSetup registers the properties, actions and conditions, and caches the body.
 * RuntimeToggledLogic copies mass, drag, gravity and lock settings onto the body when the behavior
 * starts running. PropertyUpdated handles later edits to mass, drag, angular drag and gravity.
 * Force and torque actions only store amounts in fields. FixedUpdate applies those amounts on each
 * physics step while the behavior runs, and EventManagerTick sets them back to zero. The velocity
 * actions and conditions act on ThisSceneObject directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class KPhysicsBehavior : KBehavior
{
    #region Private Members
    /// <summary>
    /// World-space pushes per direction. An action writes one, FixedUpdate applies it every physics
    /// step while it is non-zero, and EventManagerTick clears it.
    /// </summary>
    float applyForceUp;
    float applyForceDown;
    float applyForceLeft;
    float applyForceRight;

    /// <summary>
    /// Same pattern as the world forces, but passed to AddRelativeForce.
    /// </summary>
    float applyRelativeForceUp;
    float applyRelativeForceDown;
    float applyRelativeForceLeft;
    float applyRelativeForceRight;

    /// <summary>
    /// Both directions are kept as positive amounts. FixedUpdate negates the clockwise ones.
    /// </summary>
    float applyTorqueCounterClockwise;
    float applyTorqueClockwise;

    float applyRelativeTorqueCounterClockwise;
    float applyRelativeTorqueClockwise;

    /// <summary>
    /// Copied from the lock properties in RuntimeToggledLogic and turned into constraints in
    /// FixedUpdate.
    /// </summary>
    bool lock_x_pos = false;
    bool lock_y_pos = false;
    bool lock_rot = false;

    public Vector3 lockPosition;
    #endregion

    //===========================================
    //////////SETUP AND INIT
    //===========================================

    #region Setup

    Rigidbody2D rigidbody2d;
    protected override void BehaviorSetup()
    {
        behaviorName = "Physics";

        attributeMask = BehaviorAttribute.Movement | BehaviorAttribute.Colliders;

        behaviorClassName = "KPhysicsBehavior";
        version = new int[]{ 2, 0, 0 };

        physicsEnabled = true;

        AddCategoryIcon(behaviorName, "Behaviors/b_physics.png");

        ////////////////////////
        //properties
        ////////////////////////

        Dictionary<string, object> massOptionalParams = new Dictionary<string, object>();
        // These bounds also set the clamp range that ChangeMass reads back through
        // GetOptionalParameter.
        massOptionalParams.Add("lowerBound", 1.0f);
        massOptionalParams.Add("upperBound", 1000.0f);
        massOptionalParams.Add("stepSize", 1.0f);
        massOptionalParams.Add("units", "kg");
        
        AddProperty("Mass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_mass", 1.0f, massOptionalParams));

        Dictionary<string, object> dragOptionalParams = new Dictionary<string, object>();
        dragOptionalParams.Add("lowerBound", 0.0f);
        dragOptionalParams.Add("upperBound", 48.0f);
        dragOptionalParams.Add("stepSize", 0.0208333f);
        AddProperty("Drag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_drag", 0.0f, dragOptionalParams));

        Dictionary<string, object> angularDragOptionalParams = new Dictionary<string, object>();
        angularDragOptionalParams.Add("lowerBound", 0.0f);
        angularDragOptionalParams.Add("upperBound", 10.0f);
        angularDragOptionalParams.Add("stepSize", 0.001f);
        AddProperty("Angular Drag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ang_drag", 0.05f, angularDragOptionalParams));


        AddProperty("Lock Rotation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_rot", false));

        AddProperty("Lock X Position", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_x", false));

        AddProperty("Lock Y Position", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_lock_y", false));

        Dictionary<string, object> gravityOptionalParams = new Dictionary<string, object>();
        // The labels shown for the true/false choice. The same dictionary is shared by the
        // property, the action and the condition.
        gravityOptionalParams.Add("listMembers", new string[] { "On", "Off" });
        AddProperty("Gravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_gravity", true, gravityOptionalParams));

        ////////////////////////
        //Actions
        ////////////////////////

        AddAction("SetGravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_gravity", true, gravityOptionalParams));

        AddCondition("IsGravity", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_gravity", null, gravityOptionalParams));

        Dictionary<string, object> forceOptionalParams = new Dictionary<string, object>();
        forceOptionalParams.Add("units", "N");

        // Step ranges for the Change actions. The result is still clamped to the target property's
        // own bounds.
        Dictionary<string, object> changeMassSliderOptionalParams = new Dictionary<string, object>();
        changeMassSliderOptionalParams.Add("lowerBound", -10.0f);
        changeMassSliderOptionalParams.Add("upperBound", 10.0f);
        changeMassSliderOptionalParams.Add("stepSize", 1.0f);
        changeMassSliderOptionalParams.Add("units", "kg");

        Dictionary<string, object> changeSliderOptionalParams = new Dictionary<string, object>();
        changeSliderOptionalParams.Add("lowerBound", -3.0f);
        changeSliderOptionalParams.Add("upperBound", 3.0f);
        changeSliderOptionalParams.Add("stepSize", 0.5f);
        changeSliderOptionalParams.Add("units", "n");

        // The Set actions reuse the property dictionaries, so their sliders have the same range as
        // the properties.
        AddAction("SetMass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_mass", null, massOptionalParams));

        AddAction("SetDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_drag", null, dragOptionalParams));

        AddAction("SetAngularDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_angular_drag", null, angularDragOptionalParams));

        AddAction("ChangeMass", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_mass", null, changeMassSliderOptionalParams));

        AddAction("ChangeDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_drag", null, changeSliderOptionalParams));

        AddAction("ChangeAngularDrag", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_angular_drag", null, changeSliderOptionalParams));

        AddAction("AddForceUp", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_up", null, forceOptionalParams));

        AddAction("AddForceLeft", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_left", null, forceOptionalParams));

        AddAction("AddForceRight", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_right", null, forceOptionalParams));

        AddAction("AddForceDown", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_force_down", null, forceOptionalParams));

        AddAction("AddTorqueCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_torque_counter", null, forceOptionalParams));

        AddAction("AddTorqueClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_torque_clock", null, forceOptionalParams));

        AddAction("ResetVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_vel", null, forceOptionalParams));

        AddAction("AddRelativeForceUp", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_up", null, forceOptionalParams));

        AddAction("AddRelativeForceLeft", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_left", null, forceOptionalParams));

        AddAction("AddRelativeForceRight", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_right", null, forceOptionalParams));
        
        AddAction("AddRelativeForceDown", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_down", null, forceOptionalParams));

        AddAction("AddRelativeTorqueCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_torque_counter", null, forceOptionalParams));

        AddAction("AddRelativeTorqueClockwise", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add_rel_torque_clock", null, forceOptionalParams));

        Dictionary<string, object> velocityOptionalParams = new Dictionary<string, object>();
        velocityOptionalParams.Add("units", "m/s");

        AddAction("SetVelocity", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_vel", null, velocityOptionalParams));

        AddAction("AccelerateByVelocity", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_acc_vel", null, velocityOptionalParams));

        AddCondition("IsVelocityHigherThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_vel_gr", null, velocityOptionalParams));

        AddCondition("IsVelocityLessThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_vel_ls", null, velocityOptionalParams));

        // For a group owner, turns off collisions between its own collider and the collider of
        // each direct child. Deeper descendants are not visited.
        if (KBaseEnviromentManager.GetInstance ().groupManager.IsGroupOwner (gameObject))
        {
            foreach (Transform child in gameObject.transform)
            {
                if (gameObject.GetComponent<Collider2D> () != null && child.GetComponent<Collider2D> () != null)
                {
                    Physics2D.IgnoreCollision (gameObject.GetComponent<Collider2D> (), child.GetComponent<Collider2D> ());
                }
            }
        }

        // This assumes a Rigidbody2D is already on the object; every later use of rigidbody2d depends
        // on it.
        rigidbody2d = this.GetComponent<Rigidbody2D>();
    }
    //===========================================
    //////////Initialization
    //===========================================
    protected override void RuntimeToggledLogic()
    {
        // Runs only on the switch into running. It pushes every stored setting onto the body and
        // takes a snapshot of the position.
        if (behaviorRunning)
        {
            rigidbody2d.mass = GetMass();
            // Going through ToString and float.Parse accepts a value boxed as any numeric type,
            // not only float.
            rigidbody2d.drag = float.Parse(GetProperty("Drag").value.ToString());
            rigidbody2d.angularDrag = float.Parse(GetProperty("Angular Drag").value.ToString());
            rigidbody2d.freezeRotation = (bool)GetProperty("Lock Rotation").value;

            if ((bool)GetProperty("Gravity").value)
            {
                rigidbody2d.gravityScale = 1f;
            }
            else
            {
                rigidbody2d.gravityScale = 0f;
            }

            // Lock properties are read only here. Editing them while the behavior runs has no
            // effect until the next time it is toggled on.
            lock_x_pos = (bool)GetProperty("Lock X Position").value;
            lock_y_pos = (bool)GetProperty("Lock Y Position").value;
            lock_rot = (bool)GetProperty("Lock Rotation").value;

            lockPosition = transform.position;
        }
    }

    /// <summary>
    /// The body mass is the square root of a tenth of the property. Mass 10 gives 1, Mass 1000
    /// gives 10, and Mass 1 gives about 0.316.
    /// </summary>
    float GetMass()
    {
        string str_mass = GetProperty("Mass").value.ToString();

        return Mathf.Sqrt(float.Parse(str_mass) * 0.1f);
    }

    /// <summary>
    /// Handles only these four properties. The lock properties are left to RuntimeToggledLogic.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        switch (propertyName)
        {
            case "Mass":
                rigidbody2d.mass = GetMass();
                break;
            case "Drag":
                rigidbody2d.drag = float.Parse(GetProperty("Drag").value.ToString());
                break;
            case "Angular Drag":
                rigidbody2d.angularDrag = float.Parse(GetProperty("Angular Drag").value.ToString());
                break;
            case "Gravity":
                if ((bool)GetProperty("Gravity").value)
                {
                    rigidbody2d.gravityScale = 1f;
                }
                else
                {
                    rigidbody2d.gravityScale = 0f;
                }
                break;
            default:
                break;
        }
    }
    #endregion

    void FixedUpdate()
    {
        // No force or constraint is applied while the behavior is stopped.
        if (!behaviorRunning)
            return;

        //Force Up
        if (applyForceUp != 0.0f)
        {
            // Applied again on every physics step until the next EventManagerTick resets the
            // amount, so the total push depends on how many steps run in between.
            ThisSceneObject.AddForce(Vector2.up * applyForceUp);
        }

        //Force Down
        if (applyForceDown != 0.0f)
        {
            ThisSceneObject.AddForce(-Vector2.up*applyForceDown);
        }

        //Force Left
        if (applyForceLeft != 0.0f)
        {
            ThisSceneObject.AddForce(-Vector2.right * applyForceLeft);
        }

        //Force Right
        if (applyForceRight != 0.0f)
        {
            ThisSceneObject.AddForce(Vector2.right * applyForceRight);
        }

        //Apply Relative Force Up
        if (applyRelativeForceUp != 0.0f)
        {
            // Passed to AddRelativeForce rather than AddForce.
            ThisSceneObject.AddRelativeForce(Vector2.up * applyRelativeForceUp);
        }

        if (applyRelativeForceDown != 0.0f)
        {
            ThisSceneObject.AddRelativeForce(-Vector2.up * applyRelativeForceDown);
        }

        if (applyRelativeForceLeft != 0.0f)
        {
            ThisSceneObject.AddRelativeForce(-Vector2.right * applyRelativeForceLeft);
        }

        if (applyRelativeForceRight != 0.0f)
        {
            ThisSceneObject.AddRelativeForce(Vector2.right * applyRelativeForceRight);
        }

        if (applyTorqueCounterClockwise != 0.0f)
        {
            // Counter-clockwise is the positive torque direction here. The clockwise amounts are
            // negated below.
            ThisSceneObject.AddTorque(applyTorqueCounterClockwise);
        }

        if (applyTorqueClockwise != 0.0f)
        {
            ThisSceneObject.AddTorque(-applyTorqueClockwise);
        }

        if (applyRelativeTorqueCounterClockwise != 0.0f)
        {
            ThisSceneObject.AddTorque(applyRelativeTorqueCounterClockwise);
        }

        if (applyRelativeTorqueClockwise != 0.0f)
        {
            ThisSceneObject.AddTorque(-applyRelativeTorqueClockwise);
        }

        // The constraints are rebuilt from None on every step, so a lock flag that is cleared also
        // releases its constraint.
        rigidbody2d.constraints = RigidbodyConstraints2D.None;

        if (lock_x_pos)
        {
            rigidbody2d.constraints = rigidbody2d.constraints | RigidbodyConstraints2D.FreezePositionX;
        }

        if (lock_y_pos)
        {
            rigidbody2d.constraints = rigidbody2d.constraints | RigidbodyConstraints2D.FreezePositionY;
        }

        if (lock_rot)
        {
            rigidbody2d.constraints = rigidbody2d.constraints | RigidbodyConstraints2D.FreezeRotation;
        }
    }

    /// <summary>
    /// Zeroes every pending force and torque, which ends the pushes set by earlier actions.
    /// </summary>
    public override void EventManagerTick()
    {
        applyForceUp = 0.0f;
        applyForceDown = 0.0f;
        applyForceLeft = 0.0f;
        applyForceRight = 0.0f;

        applyRelativeForceUp = 0.0f;
        applyRelativeForceDown = 0.0f;
        applyRelativeForceLeft = 0.0f;
        applyRelativeForceRight = 0.0f;

        applyTorqueCounterClockwise = 0.0f;
        applyTorqueClockwise = 0.0f;

        applyRelativeTorqueCounterClockwise = 0.0f;
        applyRelativeTorqueClockwise = 0.0f;
    }


    //===========================================
    ////////////Actions
    //===========================================

    #region Actions

    public void SetMass(float f)
    {
        SetProperty("Mass", f);
    }

    public void SetDrag(float f)
    {
        SetProperty("Drag", f);
    }

    public void SetAngularDrag(float f)
    {
        SetProperty("Angular Drag", f);
    }

    /// <summary>
    /// Clamps to the Mass bounds, so 995 + 10 gives 1000. The cast assumes the stored value and the
    /// bounds are boxed floats.
    /// </summary>
    public void ChangeMass(float f)
    {
        SetProperty ("Mass", Mathf.Clamp ((float)GetProperty ("Mass").value + f, 
            (float)GetProperty("Mass").GetOptionalParameter("lowerBound"),
            (float)GetProperty("Mass").GetOptionalParameter("upperBound")));
    }

    public void ChangeDrag(float f)
    {
        // The result is clamped to Drag's 0–48 range, so a current value of 1 with a change of -3
        // gives 0.
        SetProperty("Drag", Mathf.Clamp ((float)GetProperty ("Drag").value + f,
            (float)GetProperty("Drag").GetOptionalParameter("lowerBound"),
            (float)GetProperty("Drag").GetOptionalParameter("upperBound")));
    }

    public void ChangeAngularDrag(float f)
    {
        SetProperty ("Angular Drag", Mathf.Clamp ((float)GetProperty ("Angular Drag").value + f,
            (float)GetProperty("Angular Drag").GetOptionalParameter("lowerBound"),
            (float)GetProperty("Angular Drag").GetOptionalParameter("upperBound")));
    }

    public void SetGravity(bool b)
    {
        SetProperty("Gravity", b);
    }

    /// <summary>
    /// Assigns rather than adds, so two calls with 5 and then 3 leave 3. This holds for every Add
    /// action below.
    /// </summary>
    public void AddForceUp(float power)
    {
        applyForceUp = power;
    }

    //Add Down Force
    public void AddForceDown(float power)
    {
        applyForceDown = power;
    }

    //Add Left Force
    public void AddForceLeft(float power)
    {
        applyForceLeft = power;
    }

    //Add Right Force
    public void AddForceRight(float power)
    {
        applyForceRight = power;
    }


    public void AddRelativeForceUp(float power)
    {
        applyRelativeForceUp = power;
    }

    //Add Down Force
    public void AddRelativeForceDown(float power)
    {
        applyRelativeForceDown = power;
    }

    //Add Left Force
    public void AddRelativeForceLeft(float power)
    {
        applyRelativeForceLeft = power;
    }

    //Add Right Force
    public void AddRelativeForceRight(float power)
    {
        applyRelativeForceRight = power;
    }

    public void AddTorqueCounterClockwise(float power)
    {
        applyTorqueCounterClockwise = power;
    }

    public void AddTorqueClockwise(float power)
    {
        applyTorqueClockwise = power;
    }

    public void AddRelativeTorqueCounterClockwise(float power)
    {
        applyRelativeTorqueCounterClockwise = power;
    }

    public void AddRelativeTorqueClockwise(float power)
    {
        applyRelativeTorqueClockwise = power;
    }


    /// <summary>
    /// Clears both the linear and the angular velocity directly on the body.
    /// </summary>
    public void ResetVelocity()
    {
        rigidbody2d.velocity = Vector2.zero;
        rigidbody2d.angularVelocity = 0;
    }


    /// <summary>
    /// The Vector3 is handed to ThisSceneObject.Velocity unchanged.
    /// </summary>
    public void SetVelocity(Vector3 v)
    {
        ThisSceneObject.Velocity = v;
    }


    public void AccelerateByVelocity(Vector3 v)
    {
        // The Z value is dropped and the rest is scaled by the frame time. For v=(10,0,0) with a
        // deltaTime of 0.02, the X velocity grows by 0.2.
        ThisSceneObject.Velocity += (Vector2)v * Time.deltaTime;
    }
    #endregion

    //===========================================
    ////////////Conditions
    //===========================================
    #region Conditions

    public bool IsGravity(bool b)
    {
        // True when the Gravity property matches the argument. This compares the stored setting,
        // not the body's gravityScale.
        return (bool)GetProperty("Gravity").value == b;
    }

    public bool IsVelocityHigherThan(float f)
    {
        // Both speed checks are strict, so a speed exactly equal to f fails both this one and
        // IsVelocityLessThan.
        return ThisSceneObject.Velocity.magnitude > f;
    }

    public bool IsVelocityLessThan(float f)
    {
        return ThisSceneObject.Velocity.magnitude < f;
    }

    #endregion
}
