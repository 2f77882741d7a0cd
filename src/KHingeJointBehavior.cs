/*
 * Connects this scene object to another through a 2D hinge joint with an optional motor, and draws
 * a line between the two. Setup registers the editable properties, actions and conditions, and
 * finds or creates a named child that holds the LineRenderer. Setting "Join To" builds or
 * retargets the HingeJoint2D and copies the motor and collision settings onto it, while later
 * changes to other properties push only their own value onto an existing joint. When runtime
 * stops, the connected body is made kinematic again and the joint is destroyed. Update draws the
 * line and keeps the connected body simulating while the behavior runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class KHingeJointBehavior : KBehavior
{
    /// <summary>
    /// Lives on a child object named from the class and behavior names, so a later setup can find
    /// and reuse it instead of adding a second renderer.
    /// </summary>
    private LineRenderer lineRenderer;
    private GameObject lineRendererHolder;

    private KObject joinObj;
    /// <summary>
    /// Created or reused in PropertyUpdated when "Join To" names an object, and null when no target
    /// is set or after runtime stops. The condition methods read it directly, so they expect a join
    /// to exist.
    /// </summary>
    private HingeJoint2D joint;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.Physics | BehaviorAttribute.ObjectBase;
        if (environmentManager.IsMaker())
        {
            // Counts every hinge behavior on the object, this one included, so the second hinge is
            // named "Hinge 2". Outside the maker the name is left as it already is.
            int behaviorCount = ThisObject.gameObject.GetComponents<KHingeJointBehavior>().Length;
            behaviorName = "Hinge " + behaviorCount;
        }

        behaviorClassName = "KHingeJointBehavior";
        version = new int[] { 2, 0, 0 };

        // If a child named, for example, "KHingeJointBehavior Hinge 2" already exists, setup has
        // run before and its renderer is reused. Otherwise a new child is placed at this object's
        // origin with a renderer that uses the JointBehaviorLineMaterial resource.
        if (transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null)
        {
            lineRendererHolder = new GameObject();
            lineRendererHolder.transform.SetParent(transform);
            lineRendererHolder.transform.localPosition = Vector3.zero;

            lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
            lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
            Material material = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
            lineRenderer.material = material;
        }
        else
        {
            lineRendererHolder = transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
            lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
        }

        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

        // The property and the JoinTo action receive the same options, so both offer the same list
        // of scene objects.
        Dictionary<string, object> objectOptions = new Dictionary<string, object>();
        objectOptions.Add("useSceneObjects", true);
        objectOptions.Add("removeSelf", true);
        objectOptions.Add("removeParent", true);
        objectOptions.Add("allowNone", true);
        AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, objectOptions));
        AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, objectOptions));
        AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

        AddProperty("UseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_motor", true));
        AddAction("SetUseMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_motor", false));

        // Range -1000 to 1000 in steps of 1, shared by the property and both speed actions, each
        // with a default of 500.
        Dictionary<string, object> speedOptions = new Dictionary<string, object>();
        speedOptions.Add("lowerBound", -1000f);
        speedOptions.Add("upperBound", 1000f);
        speedOptions.Add("stepSize", 1f);
        speedOptions.Add("units", "N");
        AddProperty("MotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_motor_speed", 500f, speedOptions));
        AddAction("SetMotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_motor_speed", 500f, speedOptions));
        AddAction("ChangeMotorSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_motor", 500f, speedOptions));

        AddCondition("UsingMotor", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_using_motor", false));
        AddCondition("MotorSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_motor_speed_gr", false));
        AddCondition("MotorSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_motor_speed_ls", false));

        // Range 0.01 to 0.1. DrawLine multiplies the chosen value by 10.
        Dictionary<string, object> widthOptions = new Dictionary<string, object>();
        widthOptions.Add("lowerBound", 0.01f);
        widthOptions.Add("upperBound", 0.1f);
        widthOptions.Add("stepSize", 0.01f);
        widthOptions.Add("units", "m");

        AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
        AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));

        AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_join", true));
        AddProperty("PathWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f, widthOptions));
        AddProperty("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", Color.blue));
    }

    /// <summary>
    /// On stop, the line stays visible only if a joint exists; then the connected body is made
    /// kinematic again and the joint is destroyed, so no joint exists until "Join To" is set again.
    /// On start, the line shows only when ShowPathPlay is true and a joint exists.
    /// </summary>
    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            if (joint == null)
            {
                lineRenderer.enabled = false;
            }
            else
            {
                lineRenderer.enabled = true;
            }

            if (joint != null)
            {
                joint.connectedBody.isKinematic = true;
                Destroy(joint);
                joint = null;
            }
        }
        else
        {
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
        // Drawing depends only on the renderer's enabled flag and not on behaviorRunning.
        if (lineRenderer.enabled)
        {
            DrawLine();
        }

        // This is checked every frame while running, so the connected body keeps simulating for as
        // long as the joint exists.
        if (behaviorRunning)
        {
            //make sure our connected body is simulating so we can apply forces
            if (joint != null && joint.connectedBody.isKinematic)
            {
                joint.connectedBody.isKinematic = false;
            }
        }
    }

    public void DrawLine()
    {
        KObject joinObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        if (joinObj != null)
        {
            lineRenderer.sortingLayerName = "Lines";
            lineRenderer.positionCount = 2;
            lineRenderer.startColor = (Color)GetProperty("PathColor").value;
            lineRenderer.endColor = (Color)GetProperty("PathColor").value;
            lineRenderer.startWidth = ((float)GetProperty("PathWidth").value) * 10f;
            lineRenderer.endWidth = ((float)GetProperty("PathWidth").value) * 10f;

            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, joinObj.gameObject.transform.position);
        }
    }

    /// <summary>
    /// Each branch handles one property. Only "Join To" can create a joint; the other branches
    /// change a joint only if one already exists.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        if (propertyName == "Join To")
        {
            KObject joinObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
            // With no target, the line is hidden and the joint removed. DestroyImmediate is used
            // outside play mode because Destroy is only for play mode.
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

            // Compares each hinge already on this object, by its connected body's object, against
            // the target and keeps the last match. With no match, the current joint, if any, is
            // kept and retargeted.
            HingeJoint2D[] existingJoints = gameObject.GetComponents<HingeJoint2D>();
            foreach(HingeJoint2D existingJoint in existingJoints)
            {
                if(existingJoint.connectedBody != null && existingJoint.connectedBody.gameObject == joinObj)
                {
                    joint = existingJoint;
                }
            }

            // A component is added only when there is neither a match nor a previous joint.
            if(joint == null)
            {
                //put hinge joint on this object
                joint = gameObject.AddComponent<HingeJoint2D>();
            }

            //connect it to our desired object
            joint.connectedBody = joinObj.GetComponent<Rigidbody2D>();

            // The connected anchor is in the target's local space, so the offset between the two
            // local positions is divided by the target's scale. Example: this object at (4, 2) and
            // the target at (1, 1) with scale (2, 0.5) give an offset of (3, 1) and an anchor of
            // (1.5, 2).
            Vector3 anchors = gameObject.transform.localPosition - joinObj.transform.localPosition;
            anchors.x = anchors.x / joinObj.gameObject.transform.localScale.x;
            anchors.y = anchors.y / joinObj.gameObject.transform.localScale.y;
            joint.connectedAnchor = new Vector2(anchors.x, anchors.y);

            //default is 500
            JointMotor2D motor = joint.motor;
            // JointMotor2D is a struct, so the copy is changed and then assigned back; setting a
            // field on joint.motor directly would not compile.
            motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
            joint.motor = motor;

            joint.useMotor = (bool)GetProperty("UseMotor").value;
            joint.enableCollision = (bool)GetProperty("CollideConnected").value;
        }

        // UseMotor and MotorSpeed each rewrite both the speed and the motor flag, so the joint
        // matches both properties whichever one changed.
        if (propertyName == "UseMotor" && joint != null)
        {
            JointMotor2D motor = joint.motor;
            motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
            joint.motor = motor;

            joint.useMotor = (bool)GetProperty("UseMotor").value;
        }

        if (propertyName == "MotorSpeed" && joint != null)
        {
            JointMotor2D motor = joint.motor;
            motor.motorSpeed = (float)GetProperty("MotorSpeed").value;
            joint.motor = motor;

            joint.useMotor = (bool)GetProperty("UseMotor").value;
        }

        if(propertyName == "CollideConnected" && joint != null)
        {
            joint.enableCollision = (bool)GetProperty("CollideConnected").value;
        }
    }

    /// <summary>
    /// Conditions read the live joint rather than the properties, so they need a joint to be
    /// present.
    /// </summary>
    public bool UsingMotor(bool rightValue)
    {
        return joint.useMotor == rightValue;
    }

    /// <summary>
    /// The comparison is strict: a speed equal to rightValue is neither greater nor less.
    /// </summary>
    public bool MotorSpeedGreaterThan(float rightValue)
    {
        if(joint.motor.motorSpeed > rightValue)
        {
            return true;
        }
        return false;
    }

    public bool MotorSpeedLessThan(float rightValue)
    {
        if (joint.motor.motorSpeed < rightValue)
        {
            return true;
        }
        return false;
    }

    public void SetMotorSpeed(float val)
    {
        SetProperty("MotorSpeed", val);
    }

    /// <summary>
    /// Adds to the stored speed, so 500 plus -200 stores 300. The sum is stored as it is, even when
    /// it passes the slider's ±1000.
    /// </summary>
    public void ChangeMotorSpeed(float val)
    {
        SetProperty("MotorSpeed", (float)GetProperty("MotorSpeed").value + val);
    }

    public void SetUseMotor(bool val)
    {
        SetProperty("UseMotor", val);
    }

    /// <summary>
    /// Stores only the object's name; the target is looked up by that name wherever it is needed.
    /// </summary>
    public void JoinTo(KSceneObject obj)
    {
        SetProperty("Join To", obj.name);
    }

    public void UnJoin()
    {
        SetProperty("Join To", null);
    }

    public void SetCollideConnected(bool val)
    {
        SetProperty("CollideConnected", val);
    }

    /// <summary>
    /// Removes this object's LineRenderer and the holder child, clears the target, and lets the
    /// object be duplicated again.
    /// </summary>
    protected override void OnBehaviorRemoved()
    {
        Destroy(gameObject.GetComponent<LineRenderer>());
        Destroy(lineRendererHolder);
        UnJoin();
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
    }
}
