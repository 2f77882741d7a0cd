using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Velocity is kept in this class, not on the rigidbody; it is rebuilt from the Speed and Angle
/// properties.
/// </summary>
public class KBulletMovementBehavior : KBehavior {
    private Vector2 velocity;
    private float oldMagnitude;
    private Vector2 lastGoodPos;

    public KBulletMovementBehavior() {
        // Runs as soon as the behaviour is added to the object
        // creating the class should only be setting easy (I.E. non component) variables.
    }

    protected override void BehaviorSetup() {
        // called once, ever. This is where you should put all of your behavior properties, etc.
        behaviorName = "Bullet Movement";
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorClassName = "KBulletMovementBehavior";
        version = new int[] { 2, 0, 0 };
        physicsEnabled = true;
        // Icon we use in our special behaviors layout
        AddCategoryIcon(behaviorName, "Behaviors/b_bullet.png");
        // The first parameter is the name that will be displayed on the checkbox
        // The second is the KPropertyGUI type of property it is
        // The third is the name of the category (in this case the name of our behaviour, it doesn't have to be that, it can be whatever the behaviour wants it to be.
        // The fourth is the string that represents the displayText. This will get parsed into the appropriate language
        // This is the value it will have when it is created
        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));
        // This is an example of how to add properties with specific rules.
        // In this case, it's telling the slider that it should store a value between 0 and 7.072.
        // It's also telling it that it should move in .01 increments, and that is has units of m/s.
        Dictionary<string, object> meta = new Dictionary<string, object>();
        meta.Add("lowerBound", 0f);
        meta.Add("upperBound", 7.072f);
        meta.Add("stepSize", 0.01f);
        meta.Add("units", "m/s");
        meta.Add("mathFunc", "SpeedMathFunc");
        AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", (float)6, meta));
        AddAction("SetSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", (float)6, meta));
        AddCondition("IsSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, meta));
        AddCondition("IsSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, meta));
        Dictionary<string, object> angleMeta = new Dictionary<string, object>();
        angleMeta.Add("units", "degrees");
        AddProperty("Angle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_dir", (float)0, angleMeta));
        AddAction("SetAngle", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_dir", (float)0, angleMeta));

        AddProperty("Acceleration", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_acceleration", (float)0, meta));
        AddAction("SetAcceleration", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_acceleration", (float)0, meta));

        AddProperty("Bounce Off Solids", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_bounce", false));
        AddAction("SetBounceOffSolids", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_bounce", false));
        AddCondition("IsBounce", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_bounce", null));

        AddProperty("Modify Angle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", false));
        AddAction("SetModifyAngle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_angle", false));
        AddCondition("IsModifyAngle", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", null));
        //PropertiesUpdated() is called on Setup
        AddAction("MirrorVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_mirror_vel"));
        AddAction("ResetVelocity", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_vel"));

    }

    /// <summary>
    /// Maps between the slider value and the stored speed: forward squares it, inverse takes the
    /// root. Example: a slider value of 2 gives 4, and 4 maps back to 2. The upper bound 7.072
    /// squared is about 50.
    /// </summary>
    public float SpeedMathFunc(float value, bool inverse) {
        if(inverse) {
            return Mathf.Sqrt(value);
        }
        else {
            return Mathf.Pow(value, 2f);
        }
    }

    protected override void RuntimeToggledLogic() {
        // We need to standardise these values at the start of the scene, as we don't want arbitrary values based of the time it was edited
        if(behaviorRunning) {
            // Rebuilding velocity from Speed and Angle when play starts ignores any value left
            // over from editing; stopping zeroes it.
            ResetVelocity();
        }
        else {
            velocity = new Vector2(0f, 0f);
        }
    }
    void OnCollisionEnter2D(Collision2D collision) {
        bool bounce = (bool)GetProperty("Bounce Off Solids").value;
        if (bounce && behaviorRunning && (bool)GetProperty("Active").value) {
            ContactPoint2D contact = collision.contacts[0];

            bool modifyAngle = (bool)GetProperty("Modify Angle").value;

            // Reflecting off the first contact normal keeps the speed but flips the component
            // along the normal; the result is then rescaled to oldMagnitude so repeated bounces do
            // not drift in speed.
            velocity = Vector3.Reflect(new Vector3(velocity.x, velocity.y, 0), new Vector3(contact.normal.x, contact.normal.y, 0));
            // If velocity is zero, normalized gives zero, so the bullet stays still after the
            // bounce.
            velocity = velocity.normalized * oldMagnitude;
            CheckForward();

            // Moving back to the position recorded before the last physics step pulls the object
            // out of the solid, so the next step does not register the same collision again.
            transform.localPosition = lastGoodPos;
        }
    }

    void FixedUpdate () {
        if (!behaviorRunning || !(bool)GetProperty("Active").value)
            return;

        float acceleration = (float)GetProperty("Acceleration").value;
        // Acceleration is added once per physics step along the current direction, not scaled by
        // deltaTime, so its effect depends on the fixed timestep. A zero velocity stays zero
        // because its normalized vector is zero.
        velocity = velocity + (acceleration * velocity.normalized);

        lastGoodPos = transform.localPosition;

        // Movement is driven by position each step; the rigidbody's own velocity and spin are
        // cleared afterwards so physics forces do not add to the behaviour's velocity.
        ThisSceneObject.MovePosition((Vector2)transform.localPosition + velocity * Time.deltaTime);

        ThisSceneObject.Velocity = new Vector2(0,0);
        GetComponent<Rigidbody2D>().angularVelocity = 0;

        // Rotation is frozen only when no rotate behaviour is attached, so that behaviour can
        // still turn the object.
        if(GetComponent<KRotateBehavior>() == null) {
            GetComponent<Rigidbody2D>().freezeRotation = true;
        }
    }

    public void ResetVelocity() {
        float speed = (float)GetProperty("Speed").value;
        float angle = (float)GetProperty("Angle").value;
        var rot = Quaternion.AngleAxis(angle, Vector3.forward);
        Vector3 direction = rot * Vector3.right;

        velocity = direction * speed;
        // oldMagnitude is only set here, so bounces restore this speed even after acceleration has
        // changed it.
        oldMagnitude = velocity.magnitude;

        CheckForward();
    }    

    private void CheckForward() {
        bool modifyAngle = (bool)GetProperty("Modify Angle").value;
        if(modifyAngle) {
            // Atan2 takes x before y, which gives the angle measured from the up axis; rotating
            // about the back axis turns it clockwise. Example: velocity (1,0) gives 90, so the
            // object faces right.
            float angle = Mathf.Atan2(velocity.x, velocity.y) * 180 / Mathf.PI;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.back);
        }
    }

    public void SetAcceleration(float f) {
        SetProperty("Acceleration", f);
    }

    public void SetModifyAngle(bool b) {
        SetProperty("Modify Angle", b);
    }

    public void SetBounceOffSolids(bool b) {
        SetProperty("Bounce Off Solids", b);
    }

    /// <summary>
    /// Changing speed or angle rebuilds velocity at once, so any acceleration built up so far is
    /// lost.
    /// </summary>
    public void SetSpeed(float f) {
        SetProperty("Speed", f);
        ResetVelocity();
    }

    public void SetAngle(float f) {
        SetProperty("Angle", f);
        ResetVelocity();
    }
    /// <summary>
    /// Mirroring leaves oldMagnitude unchanged.
    /// </summary>
    public void MirrorVelocity() {
        velocity *= -1f;
    }

    public void SetActive(bool b) {
        SetProperty("Active", b);
    }

    public bool IsActive(bool b) {
        return ((bool)GetProperty("Active").value == b);
    }

    public bool IsModifyAngle(bool b) {
        return ((bool)GetProperty("Modify Angle").value == b);
    }

    public bool IsBounce(bool b) {
        return ((bool)GetProperty("Bounce Off Solids").value == b);
    }

    public bool IsSpeedGreaterThan(float f) {
        return ((float)GetProperty("Speed").value > f);
    }

    public bool IsSpeedLessThan(float f) {
        return ((float)GetProperty("Speed").value < f);
    }
}
