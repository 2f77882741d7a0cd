/*
 * Drives a physics body toward or away from another named object every frame, using editable
 * speed, zones, allowed axes, direction and optional rotation. Update computes the offset to the
 * target each frame, first mapping positions through the camera that renders each object's layer
 * when the two layers differ. It then restricts the offset to the allowed axes, checks it against
 * the inactive and active zones, and turns it into a movement vector. Without physics, that vector
 * becomes the Rigidbody2D velocity directly. With physics, Update damps the current velocity and
 * FixedUpdate adds the vector as a force. translateVector is the state shared between the two.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
//   this behavior moves one object towards or away from another
//				 - parameters: speed, rotation, active zone, inactive zone, directions, direction
/// </summary>

public class KMoveBehavior : KBehavior
{

    /// <summary>
    /// Rebuilt from zero at the start of each Update and read by FixedUpdate. Whenever Update
    /// returns early, FixedUpdate applies no force.
    /// </summary>
    private Vector3 translateVector;
	
	/// <summary>
	/// SmoothDamp keeps its per-axis rate in these fields between frames, so they must outlive a
	/// single Update call.
	/// </summary>
	private float walkDeaccelerationVolx;
	private float walkDeaccelerationVoly;
    private GameObject sceneCamera;
    protected override void BehaviorSetup() 
	{
		attributeMask 		= BehaviorAttribute.AdditionalFunctionality;
		behaviorName 		= "Move Towards";
		behaviorClassName	= "KMoveBehavior";
        version = new int[3]{2,0,0};

		physicsEnabled 		= true;

        AddCategoryIcon(behaviorName, "Behaviors/b_move_towards.png");
        AddProperty("Active",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_active",true));
		AddAction("SetActive",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_set_active",true));
		AddCondition("IsActive",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_active",null));

		Dictionary<string, object> objectListParameters = new Dictionary<string, object>();
		objectListParameters.Add("useSceneObjects"	,true);
		objectListParameters.Add("removeSelf"		,true);
		objectListParameters.Add("allowNone"		,true);
		AddProperty("Object",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_obj",null,objectListParameters));
		AddAction("SetObject",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_set_obj",null,objectListParameters));
		AddCondition("IsFollowingObject",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_is_obj",null,objectListParameters));

		Dictionary<string, object> speedParameters = new Dictionary<string, object>();
		speedParameters.Add("lowerBound"	, 0.1f);
		// Through SpeedMathFunc, 7.072 squared is about 50.
		speedParameters.Add("upperBound"	, 7.072f);
		speedParameters.Add("stepSize"		, 0.01f);
		speedParameters.Add("units"			, "m/s");
		speedParameters.Add("mathFunc"		, "SpeedMathFunc");
		
        AddProperty("Speed",new KProperty(KProperty.KPropertyGUI.Slider	,behaviorName	,"lbl_dsp_speed",0.5f,speedParameters));
        AddAction("SetSpeed",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_set_speed",0.5f,speedParameters));
        AddCondition("IsSpeedGreaterThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_gr_speed",null,speedParameters));
        AddCondition("IsSpeedLessThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_ls_speed",null,speedParameters));

        AddProperty("Rotate",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_rotate",false));
        AddAction("SetRotate",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_set_rotate",false));
        AddCondition("DoesRotate",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_rotate",null));

        AddProperty("Physics",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_physics",false));
		
		Dictionary<string, object> directionParameters = new Dictionary<string, object>();
		directionParameters.Add("listMembers", new string[2]{"Towards", "Away" });
		
        AddProperty("Direction",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_movement","Towards",directionParameters));
        AddAction("SetDirection",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_set_movement","Towards",directionParameters));
        AddCondition("IsDirection",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_movement",null,directionParameters));

		Dictionary<string, object> directionsParameters = new Dictionary<string, object>();
		directionsParameters.Add("listMembers", new string[4]{"All Directions", "Up/Down, Left/Right", "Left & Right", "Up & Down"});
		
        AddProperty("Directions",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_dir","All Directions",directionsParameters));
        AddAction("SetDirections",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_set_dir","All Directions",directionsParameters));
        AddCondition("IsDirections",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_dir",null,directionsParameters));

		Dictionary<string, object> activeZoneParameters = new Dictionary<string, object>();
		activeZoneParameters.Add("lowerBound"	, 0.1f);
		activeZoneParameters.Add("upperBound"	, 50.0f);
		activeZoneParameters.Add("stepSize"		, 0.05f);
		activeZoneParameters.Add("units"		, "m");
		activeZoneParameters.Add("infinite"		, true);
		
        AddProperty("Active Zone",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_active_zone"	,10f,activeZoneParameters));
        AddAction("SetActiveZone",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_set_active_zone",10f,activeZoneParameters));
        AddCondition("IsActiveZoneGreaterThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_active_gr",null,activeZoneParameters));
        AddCondition("IsActiveZoneLessThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_active_ls",null,activeZoneParameters));

		AddProperty("Inactive Zone",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_inactive_zone"	,0.25f,activeZoneParameters));
        AddAction("SetInactiveZone",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_set_inactive_zone",0.25f,activeZoneParameters));
        AddCondition("IsInactiveZoneGreaterThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_inactive_gr",null,activeZoneParameters));
        AddCondition("IsInactiveZoneLessThan",new KProperty(KProperty.KPropertyGUI.Slider,behaviorName,"lbl_dsp_inactive_ls",null,activeZoneParameters));

        // Looked up once at setup by a fixed hierarchy path. It is used only for objects on layers
        // other than 0, 11 and 12.
        sceneCamera = GameObject.Find("_Scene UI Root (2D)/Scene Camera");
    }
	
	// translates inner speed measures to unity ones
    public float SpeedMathFunc(float value,bool inverse)
	{
		// The two branches are inverses of each other. The forward branch squares the value (2 →
		// 4), and the inverse branch takes its square root (4 → 2).
		if(inverse)
		{
			return Mathf.Sqrt(value);
		}
		return Mathf.Pow(value,2.0f);
	}
	
	public override void PropertyUpdated(string propertyName)
	{
        switch (propertyName)
        {
            case "Active":
                bool active = (bool)GetProperty("Active").value;

                if (!active)
                {
                    // Stopping takes effect immediately by zeroing velocity. Update also skips all
                    // further movement while Active is false.
                    GetComponent<Rigidbody2D>().velocity = Vector3.zero;
                }
                break;
        }
    }
	
    protected override void RuntimeToggledLogic()
    {
        // Freezing rotation on every runtime toggle means physics forces never spin the body. Only
        // Orientated turns it.
        GetComponent<Rigidbody2D>().freezeRotation = true;
    }
	
	private void Orientated()
	{
		// The turn rate grows with speed: at speed 0.5, r is 5, and at 60 frames per second each
		// frame closes about 8% of the remaining angle.
		float r = 10.0f * (float)GetProperty("Speed").value;
		
		// LookRotation with Vector3.forward as the forward axis and velocity as up turns the
		// object's local up axis toward the direction it is currently moving.
		Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward,(Vector3)gameObject.GetComponent<Rigidbody2D>().velocity);
		// The cap at 1 stops the interpolation from overshooting when a frame is long or the speed
		// is high.
		float lerpAmount = Mathf.Min( r * Time.deltaTime, 1.0f);
		transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, lerpAmount);

	}
	
	private void Update()
	{
		translateVector = Vector3.zero;

		if(!((bool)GetProperty("Active").value))
		{
			return;
		}
		
		if(!behaviorRunning)
		{
			return;
		}
			
		// The target is resolved by name every frame, so renaming or removing it stops movement on
		// the next frame.
		KObject followedObj = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Object").value); 
	
		if(followedObj == null)
		{
			return;
		}

        if(gameObject.layer != followedObj.gameObject.layer)
        {
            Vector3 screenSpaceSelf;
            // Objects on layers 0, 11 and 12 are projected with the main camera, and all others
            // with the scene camera. Both screen points are then mapped back with the main camera,
            // so the two positions can be compared in one space.
            if (gameObject.layer == 0 || gameObject.layer == 11 || gameObject.layer == 12)
            {
                screenSpaceSelf = Camera.main.WorldToScreenPoint(transform.position);
            }
            else
            {
                screenSpaceSelf = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(transform.position);
            }

            Vector3 screenSpaceFollowed;
            if (followedObj.gameObject.layer == 0 || followedObj.gameObject.layer == 11 || followedObj.gameObject.layer == 12)
            {
                screenSpaceFollowed = Camera.main.WorldToScreenPoint(followedObj.gameObject.transform.position);
            }
            else
            {
                screenSpaceFollowed = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(followedObj.gameObject.transform.position);
            }

            screenSpaceSelf = Camera.main.ScreenToWorldPoint(screenSpaceSelf);
            screenSpaceFollowed = Camera.main.ScreenToWorldPoint(screenSpaceFollowed);
            translateVector = screenSpaceFollowed - screenSpaceSelf;
        }
        else
        {
            translateVector = followedObj.gameObject.transform.position - transform.position;
        }
		
		if(GetProperty("Directions").value.Equals("Left & Right"))
		{
            translateVector.y = 0.0f;
		}

        if(GetProperty("Directions").value.Equals("Up & Down"))
		{
			translateVector.x = 0.0f;
		}

        if(GetProperty("Directions").value.Equals("Up/Down, Left/Right"))
        {
            // Only the dominant axis is kept. (5, 2) becomes (5, 0), while (3, 4) and ties such as
            // (3, 3) keep y and zero x.
            if(((Mathf.Abs(translateVector.x)) > (Mathf.Abs(translateVector.y))))
            {
                translateVector.y = 0;
            }
            else
            {
                translateVector.x = 0;
            }
        }

        // Both zones are scaled by 10 to match the positions. An Active Zone of 10 covers offsets
        // under 100 units, and the default Inactive Zone of 0.25 covers offsets under 2.5.
        float activeZoneValue 	= (float)GetProperty("Active Zone").value*10;
		float inactiveZoneValue = (float)GetProperty("Inactive Zone").value*10;
		
		// Each axis is tested separately, so the zones are squares, not circles. An offset of (2,
		// 2) with inactive zone 2.5 stops movement, while (3, 1) does not.
		if((Mathf.Abs(translateVector.x) < inactiveZoneValue) && (Mathf.Abs(translateVector.y) < inactiveZoneValue))
		{
			translateVector = Vector3.zero;
		}
        else if((Mathf.Abs(translateVector.x) < activeZoneValue) && (Mathf.Abs(translateVector.y) < activeZoneValue))
		{
			float speed = (float)GetProperty("Speed").value; 
			// Normalising makes the pull independent of distance. Only the direction is kept, and
			// its length becomes Speed, before the later ×10.
			translateVector		= translateVector.normalized*speed;

			if(((string)GetProperty("Direction").value) == "Away")
			{
                translateVector *= -1.0f;
			}
			
			if((bool)GetProperty("Rotate").value)
			{
				// Rotation happens only while the target is inside the active zone. Outside it,
				// the current facing is kept.
				Orientated();
			}
		}
		else
		{
			// A target beyond the active zone on either axis produces no movement, the same as one
			// inside the inactive zone.
			translateVector		= Vector3.zero;
		}

        // The final scale: Speed 0.5 becomes a velocity or force of length 5.
        translateVector *= 10;
        
		if(!((bool)GetProperty("Physics").value))
		{
			// Without physics, velocity is overwritten each frame, so collisions and other forces
			// cannot change the motion for longer than one frame.
			gameObject.GetComponent<Rigidbody2D>().velocity	= translateVector;
		}
		else
		{
			float walkDeacceleration		= 1.0f;
			
			Vector3 veloc = gameObject.GetComponent<Rigidbody2D>().velocity;
			// With physics, existing velocity eases toward zero over about one second, while
			// FixedUpdate pushes with translateVector as a force.
			veloc.x							= Mathf.SmoothDamp(gameObject.GetComponent<Rigidbody2D>().velocity.x, 0f, ref walkDeaccelerationVolx, walkDeacceleration);
			veloc.y							= Mathf.SmoothDamp(gameObject.GetComponent<Rigidbody2D>().velocity.y, 0f, ref walkDeaccelerationVoly, walkDeacceleration);
		
			gameObject.GetComponent<Rigidbody2D>().velocity	= veloc;	
		}
	}
	
	private void FixedUpdate()
	{
		if(!behaviorRunning)
		{
			return;
		}
		
		// The force is added only in physics mode. In direct mode, Update has already set the
		// velocity.
		if((bool)GetProperty("Physics").value)
		{
			gameObject.GetComponent<Rigidbody2D>().AddForce(translateVector);
		}
	}
	
	public void SetObject(KSceneObject obj)
	{
		// Only the name is stored, so IsFollowingObject and Update look the object up again by
		// name.
		SetProperty("Object",obj.Name);
	}

	public void SetDirection(string dir)
	{
		SetProperty("Direction",dir);
	}

	public void SetDirections(string dir)
	{
		SetProperty("Directions",dir);
	}
	
	public void SetActive(bool b)
	{
		SetProperty("Active",b);
	}
	
	public void SetSpeed(float f)
	{
		SetProperty("Speed",f);
	}
	
	public void SetRotate(bool b)
	{
		SetProperty("Rotate",b);
	}
	
	public void SetActiveZone(float f)
	{
		SetProperty("Active Zone",f);
	}

	public void SetInactiveZone(float f)
	{
		SetProperty("Inactive Zone",f);
	}
	
	public bool IsFollowingObject(KSceneObject obj)
	{
		// The looked-up object is cast to KSceneObject and compared by reference with the
		// argument.
		KSceneObject localObj = (KSceneObject)KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Object").value);
		
		if(localObj == null)
		{
			return false;
		}
		
		return localObj == obj;
	}

	public bool IsActive(bool b)
	{
		return ((bool)GetProperty("Active").value) == b;
	}

	public bool DoesRotate(bool b)
	{
		return ((bool)GetProperty("Rotate").value) == b;
	}
	
	public bool IsSpeedGreaterThan(float f)
	{
		return (float)GetProperty("Speed").value > f;
	}

	public bool IsSpeedLessThan(float f)
	{
		return (float)GetProperty("Speed").value < f;
	}

	public bool IsDirections(string s)
	{
		bool r = true;
		return (((string)GetProperty("Directions").value).Equals(s)) == r;
	}

	public bool IsDirection(string s)
	{
		bool r = true;
		return (((string)GetProperty("Direction").value).Equals(s)) == r;
	}
	
	public bool IsActiveZoneGreaterThan(float f)
	{
		return (float)GetProperty("Active Zone").value > f;
	}
	
	public bool IsActiveZoneLessThan(float f)
	{
		return (float)GetProperty("Active Zone").value < f;
	}
	
	public bool IsInactiveZoneGreaterThan(float f)
	{
		return (float)GetProperty("Inactive Zone").value > f;
	}
	
	public bool IsInactiveZoneLessThan(float f)
	{
		return (float)GetProperty("Inactive Zone").value < f;
	}
}
