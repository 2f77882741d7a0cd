/*
 * Connects this object to another scene object named in Join To with a HingeJoint2D, draws a line
 * between them, and can drive the hinge with a motor toward a set angle. PropertyUpdated builds,
 * reuses or removes the joint as Join To changes, and pushes motor and collision settings into it.
 * RuntimeToggledLogic removes the joint on stop and, on start, records the bearing to the
 * connected body, which Update uses for the motor target. Update redraws the line and recomputes
 * the motor speed each frame. Several instances may sit on one object, each with its own named
 * child holding its LineRenderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class KElbowJointBehavior : KBehavior
{
    LineRenderer lineRenderer;
    GameObject lineRendererHolder;
    KObject joinObj;
    HingeJoint2D joint;

    /// <summary>
    /// Target angle. Update refills it from MotorToAngle, converted to radians, every frame.
    /// </summary>
    float motorToAngle;

    /// <summary>
    /// Bearing in radians from this object to the connected body, taken when the runtime starts.
    /// Update subtracts it from the target angle.
    /// </summary>
    float angleDiff;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.MultipleAllowed;


        if (environmentManager.IsMaker())
        {
            // When IsMaker() is true, the count includes this component, so the first joint is
            // named Joint 1 and a second one Joint 2. Otherwise behaviorName keeps its existing
            // value.
            int behaviorCount = ThisObject.gameObject.GetComponents<KElbowJointBehavior>().Length;
            behaviorName = "Joint " + behaviorCount;
        }
        behaviorClassName = "KElbowJointBehavior";
        version = new int[3] { 2, 0, 0 };


        // The holder child is found by class name plus behavior name, so setup run again on the
        // same object reuses its LineRenderer instead of adding another.
        if (transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null)
        {
            lineRendererHolder = new GameObject();
            lineRendererHolder.transform.SetParent(transform);
            lineRendererHolder.transform.localPosition = Vector3.zero;

            lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
            lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
            Material lineMat = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
            lineRenderer.material = lineMat;
        }
        else
        {
            lineRendererHolder = transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
            lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
        }


        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

        // The same option set is passed to both the Join To property and the JoinTo action.
        Dictionary<string, object> additionalProps = new Dictionary<string, object>();
        additionalProps.Add("useSceneObjects", true);
        additionalProps.Add("removeSelf", true);
        additionalProps.Add("removeParent", true);
        additionalProps.Add("allowNone", true);

        AddProperty("Join To", new KProperty(
            KProperty.KPropertyGUI.List,
            behaviorName,
            "lbl_dsp_join",
            null,
            additionalProps
        ));


        AddAction("UnJoin", new KProperty(
            KProperty.KPropertyGUI.None,
            behaviorName,
            "lbl_dsp_unjoin"
        ));


        AddAction("JoinTo", new KProperty(
            KProperty.KPropertyGUI.List,
            behaviorName,
            "lbl_dsp_join",
            null,
            additionalProps
        ));


        AddProperty("UseMotor", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_use_angle",
            true
        ));

        AddAction("SetUseMotor", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_use_set_angle",
            false
        ));

        Dictionary<string, object> angleProps = new Dictionary<string, object>();
        angleProps.Add("lowerBound", -1000f);
        angleProps.Add("upperBound", 1000f);
        angleProps.Add("stepSize", 1f);
        angleProps.Add("units", "N");

        Dictionary<string, object> angleStrengthProps = new Dictionary<string, object>();
        angleStrengthProps.Add("lowerBound", 1f);
        angleStrengthProps.Add("upperBound", 5f);
        angleStrengthProps.Add("stepSize", 0.1f);
        angleStrengthProps.Add("units", "N");
        AddProperty("MotorToAngle", new KProperty(
               KProperty.KPropertyGUI.Angle,
               behaviorName,
               "lbl_dsp_to_angle",
               0.0f
           ));
        AddProperty("MotorToAngleStrength", new KProperty(
               KProperty.KPropertyGUI.Slider,
               behaviorName,
               "lbl_dsp_strenght",
               1f,
               angleStrengthProps
           ));
        AddAction("SetMotorAngle", new KProperty(
               KProperty.KPropertyGUI.Angle,
               behaviorName,
               "lbl_dsp_set_to_angle",
               0.0f
           ));

        AddAction("SetMotorAnglePower", new KProperty(
               KProperty.KPropertyGUI.Slider,
               behaviorName,
               "lbl_dsp_set_strength",
               1f,
               angleStrengthProps
           ));
        AddCondition("UsingMotor", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_use_angle",
            false
        ));

        Dictionary<string, object> sliderProps = new Dictionary<string, object>();
        sliderProps.Add("lowerBound", 0.01f);
        sliderProps.Add("upperBound", 0.1f);
        sliderProps.Add("stepSize", 0.01f);
        sliderProps.Add("units", "m");

        AddProperty("CollideConnected", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_collide_connected",
            false
        ));

        AddAction("SetCollideConnected", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_set_collide_connected"
        ));

        AddProperty("ShowPathPlay", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_show_join",
            true
        ));
        AddProperty("PathWidth", new KProperty(
            KProperty.KPropertyGUI.Slider,
            behaviorName,
            "lbl_dsp_join_width",
            0.01f,
            sliderProps));

        AddProperty("PathColor", new KProperty(
            KProperty.KPropertyGUI.Color,
            behaviorName,
            "lbl_dsp_join_color",
            Color.blue));

    }

    protected override void RuntimeToggledLogic()
    {
        // On stop the joint is removed and the line is turned back on for editing.
        if (!behaviorRunning)
        {
            lineRenderer.enabled = true;
            if (joint != null)
            {
                // Destroy cannot be used outside play mode, so teardown at edit time uses
                // DestroyImmediate.
                if (!Application.isPlaying)
                {
                    DestroyImmediate(joint);
                }
                else
                {
                    Destroy(joint);
                }
                joint = null;
            }
        }
        else
        {
            if (joint != null)
            {
                Vector3 diff = joint.connectedBody.gameObject.transform.localPosition - transform.localPosition;
                // Atan2 returns radians: a connected body straight above, at offset (0, 1), gives
                // π/2.
                angleDiff = Mathf.Atan2(diff.y, diff.x);
            }
            // During play the line shows only when ShowPathPlay is on and a joint exists.
            if ((bool)GetProperty("ShowPathPlay").value && joint != null)
            {
                lineRenderer.enabled = true;
            }
            else
            {
                lineRenderer.enabled = false;
            }
        }
    }

    void Update()
    {
        if (lineRenderer.enabled)
        {
            DrawLine();
        }
        if (behaviorRunning && joint)
        {
            JointMotor2D motor = joint.motor;
            motorToAngle = (float)GetProperty("MotorToAngle").value * Mathf.Deg2Rad;

            // d1 points at the target angle turned back a quarter turn and by angleDiff, and d2
            // points at the hinge's current angle.
            Vector2 d1 = new Vector2(Mathf.Cos(motorToAngle - (Mathf.PI / 2) - angleDiff), Mathf.Sin(motorToAngle - (Mathf.PI / 2) - angleDiff));

            float jointAngle = joint.jointAngle * Mathf.Deg2Rad;
            Vector2 d2 = new Vector2(Mathf.Cos(jointAngle), Mathf.Sin(jointAngle));

            // dot is the cosine between the two directions: 1 when they align, 0 a quarter turn
            // apart, and negative beyond that, which reverses the push.
            float dot = Vector2.Dot(d1, d2);

            // The previous speed is scaled by 0.3·dot, then dot·(300 + 600·strength) is added.
            // With strength 1, dot 0.5 and a previous speed of 900: 900·0.15 = 135, plus 0.5·900 =
            // 450, giving 585.
            motor.motorSpeed *= dot * 0.3f;
            motor.motorSpeed += dot * (300 + ((float)GetProperty("MotorToAngleStrength").value) * 600);

            joint.motor = motor;
            joint.useMotor = (bool)GetProperty("UseMotor").value;
            joint.autoConfigureConnectedAnchor = false;
        }

        if (behaviorRunning)
        {
            // While running, the connected body is forced non-kinematic so the hinge can move it.
            if (joint != null && joint.connectedBody.isKinematic)
            {
                joint.connectedBody.isKinematic = false;
            }
        }
    }

    #region DRAW
    public void DrawLine()
    {
        // Looks up the target by name every frame. A name that resolves to no object hides the
        // line.
        KObject joinObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);

        if (joinObj == null)
        {
            lineRenderer.enabled = false;
        }

        if (joinObj != null)
        {
            lineRenderer.sortingLayerName = "Lines";
            lineRenderer.positionCount = 2;
            lineRenderer.startColor = (Color)GetProperty("PathColor").value;
            lineRenderer.endColor = (Color)GetProperty("PathColor").value;
            lineRenderer.startWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.endWidth = (float)GetProperty("PathWidth").value * 10;
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, joinObj.gameObject.transform.position);
        }
    }
    #endregion

    public override void PropertyUpdated(string propertyName)
    {
        if (propertyName == "Join To")
        {
            if (GetProperty("Join To") != null)
            {
                // A Join To that resolves to no object removes the joint, hides the line and
                // returns before any joint is built.
                KObject joinObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
                if (joinObj == null)
                {
                    lineRenderer.enabled = false;
                    if (!Application.isPlaying)
                    {
                        DestroyImmediate(joint);
                    }
                    else
                    {
                        Destroy(joint);
                    }
                    joint = null;
                    return;
                }
                else
                {
                    lineRenderer.enabled = true;
                }

                // Reuses a hinge on this object already connected to the target before adding a
                // new HingeJoint2D.
                HingeJoint2D[] allJoints = gameObject.GetComponents<HingeJoint2D>();
                foreach (HingeJoint2D existingJoint in allJoints)
                {
                    if (existingJoint.connectedBody != null && existingJoint.connectedBody.gameObject == joinObj)
                    {
                        joint = existingJoint;
                    }
                }
                if (joint == null)
                {
                    joint = gameObject.AddComponent<HingeJoint2D>();
                }
                // The target object must carry a Rigidbody2D for the joint to connect.
                joint.connectedBody = joinObj.GetComponent<Rigidbody2D>();
                // The anchor is this object's offset from the target, divided by the target's
                // scale. This object at (3, 1), target at (1, 1) with scale (2, 1), gives anchor
                // (1, 0).
                Vector3 diff = gameObject.transform.localPosition - joinObj.transform.localPosition;
                diff.x /= joinObj.gameObject.transform.localScale.x;
                diff.y /= joinObj.gameObject.transform.localScale.y;
                joint.connectedAnchor = new Vector2(diff.x, diff.y);
                // Writes the motor struct back unchanged, then copies UseMotor and
                // CollideConnected from the properties into the joint.
                JointMotor2D motor = joint.motor;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
                joint.enableCollision = (bool)GetProperty("CollideConnected").value;
            }
        }
        if (propertyName == "UseMotor")
        {
            if (joint != null)
            {
                JointMotor2D motor = joint.motor;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
            }
        }
        if (propertyName == "MotorToAngle")
        {
            if (joint != null)
            {
                motorToAngle = (float)GetProperty("MotorToAngle").value;
                JointMotor2D motor = joint.motor;
                joint.motor = motor;
                joint.useMotor = (bool)GetProperty("UseMotor").value;
            }
        }

        if (propertyName == "CollideConnected")
        {
            if (joint != null)
            {
                joint.enableCollision = (bool)GetProperty("CollideConnected").value;
            }
        }
    }
    #region Conditions
    /// <summary>
    /// With no joint, motor use counts as false, so UsingMotor(false) is true.
    /// </summary>
    public bool UsingMotor(bool rightValue)
    {
        return (joint != null && joint.useMotor) == rightValue;
    }
    #endregion

    #region Actions

    public void SetMotorAngle(float val)
    {
        SetProperty("MotorToAngle", val);
    }
    public void SetMotorAnglePower(float val)
    {
        SetProperty("MotorToAngleStrength", val);
    }
    public void SetCollideConnected(bool val)
    {
        SetProperty("CollideConnected", val);
    }

    public void SetUseMotor(bool val)
    {
        SetProperty("UseMotor", val);
    }

    /// <summary>
    /// Stores the target by object name, which DrawLine and PropertyUpdated resolve again through
    /// the environment manager.
    /// </summary>
    public void JoinTo(KSceneObject obj)
    {
        SetProperty("Join To", obj.name);
    }

    /// <summary>
    /// Clears the target by writing null to Join To.
    /// </summary>
    public void UnJoin()
    {
        SetProperty("Join To", null);
    }
    #endregion

    /// <summary>
    /// Removes the line renderer and its holder, clears the join, and re-allows duplication of the
    /// scene object.
    /// </summary>
    protected override void OnBehaviorRemoved()
    {
        Destroy(gameObject.GetComponent<LineRenderer>());
        Destroy(lineRendererHolder);
        UnJoin();
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
    }
}
