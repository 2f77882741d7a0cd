/*
 * Attaches another scene object to this one by making it a child transform, so it moves with this
 * object, and stops the two from colliding. Setting "Join To" first releases the previous target
 * back under the scene root, converting its position out of the UI camera if it was on the scene
 * UI layer. It then parents the new target, converting its position between cameras when the
 * layers differ and reapplying its scale, position and rotation from its base behavior. Update
 * reapplies the parenting and the collision ignore every frame, and UnJoin restores collision
 * before clearing the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class KJoinBehavior : KBehavior
{
    /// <summary>
    /// Holds the current target. PropertyUpdated compares it with the newly named object to decide
    /// whether the old one must be released.
    /// </summary>
    public KObject joinObj;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.Physics | BehaviorAttribute.ObjectBase;
        behaviorName = "Join";
        behaviorClassName = "KJoinBehavior";
        version = new int[] { 2, 0, 0 };

        AddCategoryIcon(behaviorClassName, "Behaviors/b_join.png");

        Dictionary<string, object> options = new Dictionary<string, object>();
        options.Add("useSceneObjects", true);
        options.Add("removeSelf", true);
        options.Add("removeParent", true);
        AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, options));
        AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, options));
        AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));
        AddProperty("ShowJoint", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", false));
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Only "Join To" is handled. The UI camera is found by name and used to move objects
        // between the scene UI layer and the main view.
        if (propertyName != "Join To") return;
        KObject joinedToObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        GameObject cameraObj = GameObject.Find("Runtime Scene UI Camera");

        // Collision with the previous target is restored first, even when the same object is named
        // again; Update turns the ignore back on in the next frame.
        if (joinObj != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), false);
        }

        if(joinedToObj != joinObj)
        {
            if(joinObj != null)
            {
                // The UI camera's screen point is mapped into main camera world space with z kept,
                // so the object stays at the same spot on screen after leaving the UI layer.
                float z = joinObj.transform.position.z;
                if (joinObj.gameObject.layer == KConstants.SceneUILayer) {
                    Vector3 jTempPos = cameraObj.GetComponent<Camera>().WorldToScreenPoint(joinObj.transform.position);
                    jTempPos = UnityEngine.Camera.main.ScreenToWorldPoint(jTempPos);
                    jTempPos.z = z;
                    joinObj.transform.position = jTempPos;
                }
                joinObj.gameObject.transform.parent = KBaseEnviromentManager.GetInstance().rootObject.transform;

                // Every child, inactive ones included, moves to the default layer.
                foreach(Transform transf in joinObj.gameObject.GetComponentsInChildren<Transform>(true))
                {
                    transf.gameObject.layer = KConstants.SceneDefaultLayer;
                }
            }
        }

        joinObj = joinedToObj;
        if (joinedToObj != null)
        {
            // A joined object cannot be duplicated; OnBehaviorRemoved allows duplication again.
            gameObject.GetComponent<KSceneObject>().AllowNewDuplication = false;

            float z = transform.position.z;
            // When the layers differ, the target is moved through screen space between the main
            // and UI cameras so it keeps its place on screen, taking this object's z.
            if (joinedToObj.gameObject.layer != gameObject.layer) {
                Vector3 jTempPos;
                if (joinedToObj.gameObject.layer == KConstants.SceneUILayer) {
                    jTempPos = cameraObj.GetComponent<Camera>().WorldToScreenPoint(joinedToObj.transform.position);
                    jTempPos = UnityEngine.Camera.main.ScreenToWorldPoint(jTempPos);
                    jTempPos.z = z;
                } else {
                    jTempPos = UnityEngine.Camera.main.WorldToScreenPoint(joinedToObj.transform.position);
                    jTempPos = cameraObj.GetComponent<Camera>().ScreenToWorldPoint(jTempPos);
                    jTempPos.z = z;
                }
                joinedToObj.transform.position = jTempPos;
            }

            joinedToObj.gameObject.transform.parent = gameObject.transform;

            // set/remove some stuff (kind of a hack)
            if (joinedToObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value != null)
            {
                // Scale, position and rotation are reapplied from the target's base behavior. The
                // stored position's x and y are multiplied by 10, so 0.5 becomes 5, and the result
                // is set as the world position.
                joinedToObj.gameObject.transform.localScale = (Vector3)joinedToObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Scale").value;
                Vector3 pos = (Vector3)joinedToObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Position").value;
                pos.x *= 10;
                pos.y *= 10;
                joinedToObj.gameObject.transform.position = pos;
                joinedToObj.gameObject.transform.eulerAngles = new Vector3(0f, 0f, (float)joinedToObj.gameObject.GetComponent<KBaseBehavior>().GetProperty("Rotation").value);
            }

            // If the target has a "Sprite/Rotation" child, that child's scale is reset to one.
            Transform laserSprite = joinedToObj.transform.Find("Sprite");
            if (laserSprite != null) {
                Transform rotation = laserSprite.Find("Rotation");
                if (rotation != null) {
                    rotation.localScale = Vector3.one;
                }
            }

            KBaseEnviromentManager.GetInstance().RenameObjects(this, behaviorName, joinedToObj, behaviorRunning);
        }
    }

    /// <summary>
    /// Runs whether or not the behavior is running, and reapplies the parent and the collision
    /// ignore every frame.
    /// </summary>
    private void Update()
    {
        if (joinObj != null)
        {
            joinObj.transform.parent = this.transform;
        }

        if (joinObj != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), true);
        }
    }

    public void JoinTo(KSceneObject obj)
    {
        SetProperty("Join To", obj.name);
    }

    public void UnJoin()
    {
        // Restores collision with the current target before the property is cleared.
        KObject joinedToObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
        if (joinedToObj != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), joinedToObj.GetComponent<Collider2D>(), false);
        }
        SetProperty("Join To", null);
    }

    protected override void OnBehaviorRemoved()
    {
        UnJoin();
        gameObject.GetComponent<KSceneObject>().AllowNewDuplication = true;
    }
}
