/*
 * Drives the scene camera from stored properties and runtime actions. PropertyUpdated applies
 * Position, Rotation and a normalized zoom value to the transform and main camera, with
 * ViewportSize and OrtSize turning the zoom value into an orthographic size. The actions either
 * fix a one-off target (SetCameraPosition) or set a follow target (SetFollowObject). While the
 * environment is running, Update refreshes the target from the follow transform each frame and
 * calls Move to snap or damp towards it. FixedUpdate adds a velocity-scaled lerp for targets with
 * a moving Rigidbody2D, and Move stops damping its position while such a target moves.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extension of the basic CameraBehavior to provide camera movement and following semantics
/// </summary>
public class KCameraBehavior : KBehavior
{
	#region Editor Variables

	//the amount of time to damp
	public float smoothTime = 0.3f;

	#endregion

	#region Protected/Private Variables
	//velocity for camera position over time
	private Vector2 camPosSmoothVelocity;

	/// <summary>
	/// smooth picks damped or snapped movement; changeOrientation decides whether Move turns
	/// towards the target's Euler angles or back to zero rotation.
	/// </summary>
	private bool smooth, changeOrientation;
	/// <summary>
	/// When set, Update overwrites moveToPosition and moveToEulerAngles from this transform every
	/// frame; null means the target stays where it was last set.
	/// </summary>
	private Transform followTargetTransform;
	private Vector3 moveToPosition, moveToEulerAngles;
	protected Vector3 lastTouchPosition;
	#endregion

	#region KBehavior Methods
	protected override void BehaviorSetup() {
		attributeMask = BehaviorAttribute.ObjectBase;
		behaviorName = "Camera";
		behaviorClassName = "KCameraBehavior";
		version = new int[] {2,0,0};

		AddCategoryIcon("Position", "Behaviors/Position.png");

        AddProperty("orthographicSize", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "orthographicSize", 0.025f));
        AddProperty("Position", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_pos", new Vector3(0, 0, -4f)));
		AddProperty("Rotation", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_rot", Vector3.zero));

		Dictionary<string, object> f = new Dictionary<string, object>();
		f.Add("useSceneObjects", true);
		f.Add("allowObjectGroups", true);
		// Unlike the actions below, this condition's list also accepts object groups.
		AddCondition("IsFollowingObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_following", null, f));

		Dictionary<string, object> p = new Dictionary<string, object>();
		p.Add("useSceneObjects", true);
		AddAction("FollowObjectSmoothly", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_follow_obj_smooth", null, p));
		AddAction("FollowObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_follow_obj", null, p));
		AddAction("SetPositionToObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_set_pos_obj", null, p));
		AddAction("SetPositionToObjectSmoothly", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_set_pos_obj_smooth", null, p));

        AddAction("ZoomOut", new KProperty(KProperty.KPropertyGUI.None, "Position", "lbl_dsp_zoom_out"));
        AddAction("ZoomIn", new KProperty(KProperty.KPropertyGUI.None, "Position", "lbl_dsp_zoom_in"));

        // Overwrites the Position and Rotation defaults added above with the camera's current
        // transform values.
        SetBasePropertiesToCurrentState();
    }

    /// <summary>
    /// Set the camera properties to their base/initial state
    /// </summary>
    public void InitialState() {
        SetProperty("Position", new Vector3(0f, 0f, -4f));
		SetProperty("Rotation", Vector3.zero);
        SetProperty("orthographicSize", (0.025f));
    }

	/// <summary>
	/// When we update a property, change the main camera
	/// </summary>
	/// <param name="propertyName"></param>
	public override void PropertyUpdated(string propertyName) {

		switch(propertyName) {
            case "orthographicSize":
                float v = (float)(GetProperty("orthographicSize").value);
                v = (v < 0) ? 0 : v;
                v = (v > 1) ? 1 : v;

                // The camera's size is only changed while the behavior is running, and
                // ViewportSize reads the stored property itself rather than the local v.
                if (behaviorRunning) {
                    Camera.main.orthographicSize = ViewportSize();               

                    if (environmentManager.systemBehavior.GetProperty("Orientation") != null) {
                        // In Portrait orientation the size is multiplied by the environment
                        // manager's OrthMult; in any other orientation it is multiplied by 1.
                        Camera.main.orthographicSize *= ((string)environmentManager.systemBehavior.GetProperty("Orientation").value) == "Portrait" ? environmentManager.OrthMult : 1;
                    }
                    KBaseEnviromentManager.GetInstance().OrthographicSizeChanged();
                }

                break;
            case "Position":
                Vector3 v3 = (Vector3)(GetProperty("Position").value);
                //keep the camera from changing z value
                v3.z = -4f;
                this.gameObject.transform.localPosition = v3;
                // The background is told the new position and whether the behavior is running.
                KBaseEnviromentManager.GetInstance().SwapBackgroundModes(v3, behaviorRunning);
                break;
            case "Rotation":
                Vector3 v3rot = (Vector3)(GetProperty("Rotation").value);
                this.gameObject.transform.eulerAngles = v3rot;
                break;
		}
	}
    #endregion

    #region base properties

    /// <summary>
    /// Grab position and rotation from the scene and set properties to those values
    /// </summary>
    public void SetBasePropertiesToCurrentState() {
        SetProperty("Position", gameObject.transform.localPosition);
        SetProperty("Rotation", gameObject.transform.eulerAngles);
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Returns the proper orthographic to apply to the main camera.
    /// Note that Defaults properties to the same number as the ortho property
    /// because this method has to be called before running as well.
    /// </summary>
    /// <returns>The size.</returns>
    public float ViewportSize() {
        //experiment to apply the changing ortho value every time the size is altered, and then mainly apply it
        //when the game looad
        if (environmentManager.systemBehavior.IsLegacyResolution && environmentManager.systemBehavior.Orientation.Equals("Portrait") && behaviorRunning && Aspect() < 1.3f && GetProperty("orthographicSize") != null) {
            // Legacy portrait case: the base size is divided by OrthMult and the aspect ratio,
            // then padded by 0.1.
            return OrtSize((float)GetProperty("orthographicSize").value) / environmentManager.OrthMult / Aspect() + .1f;
        } else if (GetProperty("orthographicSize") != null && !environmentManager.systemBehavior.IsLegacyResolution && environmentManager.systemBehavior.Orientation.Equals("Landscape") && behaviorRunning) {
            // Non-legacy landscape case scales the base size up by the aspect ratio and OrthMult;
            // all other cases use the base size unchanged, and 0 is returned when the property is
            // missing.
            return OrtSize((float)GetProperty("orthographicSize").value) * Aspect() * environmentManager.OrthMult;
        }
        else if (GetProperty("orthographicSize") != null) {
            return OrtSize((float)GetProperty("orthographicSize").value);
        }

        return 0.0f;
    }

    /// <summary>
    /// Calculates the orthographic size given a baseline size
    /// </summary>
    /// <returns>The size.</returns>
    /// <param name="size">Size.</param>
    protected float OrtSize(float size) {
        // Maps the normalized value linearly, 400 units of size per 1.0; if initialCameraOrthoSize
        // were 5, the default 0.025 gives (1 + 5 - 1) * 10 = 50.
        return (size * 40 + environmentManager.initialCameraOrthoSize - 1f) * 10f;
    }

    public float Aspect() {
        // Dividing the smaller side by the larger keeps the ratio at most 1 in either orientation,
        // e.g. 1920x1080 gives 0.5625.
        return Mathf.Min(Screen.width, Screen.height) / (float)(Mathf.Max(Screen.width, Screen.height));
    }
    #endregion

    #region Movement Logic
    protected override void RuntimeToggledLogic() {
        followTargetTransform = null;
        // Starting or stopping the behavior drops any follow target and resets the move target to
        // the stored properties; smooth and changeOrientation keep their last values.
        moveToPosition = (Vector3)this.GetProperty("Position").value; 
        moveToEulerAngles = (Vector3)this.GetProperty("Rotation").value;
    }

    //Set the camera to the specified position, smoothing movement based on the passed value 
    public void SetCameraPosition(Transform t, bool smooth) {
        followTargetTransform = null;
        this.smooth = smooth;
        changeOrientation = false;
		// The target is a snapshot, so later movement of t is not tracked.
		moveToPosition = t.localPosition;
		moveToEulerAngles = t.eulerAngles;
    }

    public void SetFollowObject(GameObject obj, bool smooth, bool changeOrientation) {
        this.smooth = smooth;
        this.changeOrientation = changeOrientation;
        followTargetTransform = obj.transform;
    }
	#endregion

	#region Camera Control
    protected void Move() {
        Vector3 newPosition = transform.localPosition;
        Vector3 targetEulerAngles;
		// Without changeOrientation the camera is turned back to zero rotation rather than left
		// where it is.
		if (changeOrientation) {
			targetEulerAngles = moveToEulerAngles;
		} else {
			targetEulerAngles = Vector3.zero;
		}

        // A snapped move copies only x and y, so the camera keeps its current z.
        if (!smooth) {
            newPosition.x = moveToPosition.x;
            newPosition.y = moveToPosition.y;
			transform.eulerAngles = targetEulerAngles;
        } else if(Time.deltaTime > 0) {
			// smooth follow; damp towards the target only while it is not moving under physics
			Quaternion rotation = Quaternion.Euler(targetEulerAngles);
			// Rotation closes 5 * deltaTime of the remaining angle per frame, about 8% at 60
			// frames per second.
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, 5 * Time.deltaTime);
			if (TargetVelocity() == 0) {
				// camPosSmoothVelocity carries each axis's damping velocity between frames and
				// must persist across calls for SmoothDamp to work.
				newPosition.x = Mathf.SmoothDamp(transform.localPosition.x, moveToPosition.x, ref camPosSmoothVelocity.x, smoothTime);
				newPosition.y = Mathf.SmoothDamp(transform.localPosition.y, moveToPosition.y, ref camPosSmoothVelocity.y, smoothTime);
			}
        }

        transform.localPosition = newPosition;
    }

	/// <summary>
	/// Called from FixedUpdate, so Time.deltaTime is the fixed step; with speed 10 and a 0.02 step
	/// the camera closes 20% of the gap, and at speed 50 or more Lerp clamps the factor to 1 and
	/// the camera snaps onto the target.
	/// </summary>
	protected void PhysicsFollowMove(float speed) {
		Vector3 newPosition = transform.localPosition;
		newPosition.x = followTargetTransform.localPosition.x;
		newPosition.y = followTargetTransform.localPosition.y;
		transform.localPosition = Vector3.Lerp(transform.localPosition, newPosition, speed * Time.deltaTime);
	}

	/// <summary>
	/// Returns 0 when there is no follow target or it has no Rigidbody2D, so Move always damps
	/// towards such targets.
	/// </summary>
	protected float TargetVelocity() {
		if (followTargetTransform == null)
			return 0f;
		Rigidbody2D rigidbody2d = followTargetTransform.gameObject.GetComponent<Rigidbody2D>();
		if (rigidbody2d == null)
			return 0;
		return rigidbody2d.velocity.magnitude;
	}

    public virtual void ZoomIn() {
        float v = (float)(GetProperty("orthographicSize").value);

        // Only a value above 1 is refused, so a value of exactly 1 can still step to 1.00625.
        if (v > 1) {
            return;
        }

        this.SetProperty("orthographicSize", (float)(GetProperty("orthographicSize").value) + 0.00625f);
    }

    public virtual void ZoomOut() {
        float v = (float)(GetProperty("orthographicSize").value);

        // Stepping down stops once the value is below one step, so from the default 0.025 four
        // presses bring it to roughly zero.
        if (v < 0.00625f) {
            return;
        }

        this.SetProperty("orthographicSize", (float)(GetProperty("orthographicSize").value) - 0.00625f);
    }

	protected virtual void Update() {
		if (KBaseEnviromentManager.GetInstance().IsRunning) {
            if (followTargetTransform != null) {
				// The follow target is sampled before Move so each frame moves towards the
				// target's latest local position.
				moveToPosition = followTargetTransform.localPosition;
				moveToEulerAngles = followTargetTransform.eulerAngles;
			}
			Move();
		}
	}

	protected virtual void FixedUpdate() {
		//for physics driven followers
		if (KBaseEnviromentManager.GetInstance().IsRunning) {
			if (followTargetTransform != null) {
				float speed = TargetVelocity();
				//smoothdamp can't move if there's nothing new to say
				if (smooth && speed > 0) {
					PhysicsFollowMove(speed);
				}
			}
		}
	}
	#endregion
	#region Helper Functions 
	public void FollowObjectSmoothly(KObject obj) {
		// Follows without changing orientation, so Move turns the camera back to zero rotation.
		SetFollowObject (obj.gameObject, true, false);
	}
	public void FollowObject(KObject obj) {
		SetFollowObject (obj.gameObject, false, false);
	}
	public void SetPositionToObject(KObject obj) {
		SetCameraPosition (obj.gameObject.transform, false);
	}
	public void SetPositionToObjectSmoothly(KObject obj) {
		SetCameraPosition (obj.gameObject.transform, true);
	}
	public bool IsFollowingObject(KObject obj) {
		// Compares transform references, so this is true only while that exact object is the
		// follow target; SetCameraPosition and RuntimeToggledLogic clear it.
		return followTargetTransform == obj.gameObject.transform;
	}
	#endregion
}
