/*
 * Moves a 2D physics body by tilting the device, using the accelerometer. BehaviorSetup registers
 * the editor properties, actions and conditions. RuntimeToggledLogic freezes rotation and stores a
 * baseline reading when the behavior starts running. Each frame, Update turns the tilt into
 * translateVector: it applies the dead zone, scales by speed, filters by direction and multiplies
 * by 10. With Physics off, that vector is written straight to the velocity. With Physics on, it is
 * kept for FixedUpdate to apply as a force. translateVector is the state that Update, UpdateAngle
 * and FixedUpdate share.
 */
using UnityEngine;
using System.Collections.Generic;

public class KTiltToMoveBehavior : KBehavior
{

	#region Inherited methods from superclass

	/// <summary>
	/// Baseline reading captured when the behavior starts running. Only the "Tilted towards user"
	/// mode subtracts it, so the way the device was held at start counts as level.
	/// </summary>
	private Vector3 accelerometerOffsetVector;
	private Vector3 translateVector;
	/// <summary>
	/// Per-axis threshold in g. An x or y reading whose absolute value is 0.1 or less counts as no
	/// tilt. The z entry is never read.
	/// </summary>
	private Vector3 deadZone = new Vector3(0.1f, 0.1f,  0.1f );

	protected override void BehaviorSetup()
	{
		// Required variables
		this.behaviorName = "Tilt To Move";	// Name of this behavior
		this.behaviorClassName = "KTiltToMoveBehavior";	// Name of the class behavior controls
		this.attributeMask = BehaviorAttribute.AdditionalFunctionality;	// Mask of attributes to use for the behavior
		this.version = new int[] {2, 0, 0};
		this.physicsEnabled = true;

		AddCategoryIcon(behaviorName, "Behaviors/b_tilt.png");

		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
		AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));

		// Add Properties
		Dictionary<string, object> orientDict = new Dictionary<string, object>() { { "listMembers", new string[] {"Facing up", "Tilted towards user"} } };
		KProperty orientProp = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dev_orient", "Facing up", orientDict);
		AddProperty("Device Orientation", orientProp);

		Dictionary<string, object> directionDict = new Dictionary<string, object>()
		{
			{ "listMembers", new string[] { "All Directions", "Up/Down, Left/Right", "Left & Right", "Up & Down", "None" } }
		};
		AddProperty("Movement Directions", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_move_dir", "All Directions", directionDict));
		AddAction("SetDirections", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_move_dir", "All Directions", directionDict));
		AddCondition("IsDirections", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", null, directionDict));

		AddProperty("Affects Orientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_affect_orient", true));
		AddAction("SetAffectsOrientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_affect_orient", true));
		AddCondition("DoesAffectOrientation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_is_affect_orient", null));

		KProperty physics = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", false);
		AddProperty("Physics", physics);

		// Speed property
		Dictionary<string, object> speedDict = new Dictionary<string, object>()
		{
			{ "lowerBound", 0.1f }, { "upperBound", 7.072f }, { "stepSize", 0.01f }, { "units", "m/s" }
			, { "mathFunc", "SpeedMathFunc" }
		};
		AddProperty("Speed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 0.5f, speedDict));
		AddAction("SetSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 0.5f, speedDict));
		AddCondition("IsSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, speedDict));
		AddCondition("IsSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, speedDict));
	}

	/// <summary>
	/// Named by the Speed slider's "mathFunc" entry. The forward call squares the value and the
	/// inverse takes the square root, so 0.5 maps to 0.25 and back. The upper bound 7.072 squared
	/// is about 50.
	/// </summary>
	public float SpeedMathFunc(float value, bool inverse)
	{
		if (inverse)
		{
			return Mathf.Sqrt(value);
		}
		return Mathf.Pow(value, 2);
	}

	/// <summary>
	/// Acts only when the behavior has just become running. Rotation is frozen so collisions cannot
	/// spin the body, because heading is set directly by UpdateAngle. It needs a Rigidbody2D on the
	/// same object.
	/// </summary>
	protected override void RuntimeToggledLogic()
	{
		if(behaviorRunning)
		{
			gameObject.GetComponent<Rigidbody2D>().freezeRotation = true;
			accelerometerOffsetVector = Input.acceleration;
		}
	}

	public override void PropertyUpdated( string propertyName )
	{

	}

	private void UpdateAngle()
	{
		// A zero vector has no direction to face, so the object keeps its last heading while at
		// rest.
		if (translateVector == Vector3.zero)
			return;
		float speed = 10f * (float)GetProperty("Speed").value;
		// The up argument reduces to translateVector itself. The object's local up is turned to
		// point along the movement in the XY plane, with forward kept on the world Z axis.
		Quaternion q = Quaternion.LookRotation(Vector3.forward, transform.position + translateVector - transform.position);
		// The turn rate is 10 × Speed per second, capped at a full snap. For example, Speed 0.5 at
		// 60 fps gives 5 × 0.0167 ≈ 0.083 of the way per frame.
		float slerpAmount = Mathf.Min(speed * Time.deltaTime, 1f);
		transform.rotation = Quaternion.Lerp(transform.rotation, q, slerpAmount);
	}

	private void Update()
	{
		if(!behaviorRunning || !((bool)GetProperty("Active").value))
		{
			return;
		}

		// Cleared each frame, so a missing reading can never leave the previous frame's motion in
		// place.
		translateVector = Vector3.zero;

		if (((string)GetProperty("Device Orientation").value).Equals("Facing up"))
		{
			Vector3 acceleration = Input.acceleration;
			translateVector = new Vector3(acceleration.x, acceleration.y, 0f);
		}
		else
		{
			// The baseline is removed, and -z drives vertical motion, because tilting a device
			// held toward the user changes z rather than y.
			Vector3 acceleration = Input.acceleration - accelerometerOffsetVector;
			translateVector = new Vector3(acceleration.x, -acceleration.z, 0f);
		}

		// Dead zone example: x = 0.08 becomes 0, while x = 0.3 stays 0.3.
		translateVector.x = Mathf.Abs(translateVector.x) > deadZone.x ? translateVector.x : 0f;
		translateVector.y = Mathf.Abs(translateVector.y) > deadZone.y ? translateVector.y : 0f;

		float speed = (float)GetProperty("Speed").value;

		translateVector *= speed;

		// Single-axis modes clear the blocked axis in the vector and also in the body's current
		// velocity. This removes drift left by gravity or collisions.
		if ((string)GetProperty("Movement Directions").value == "Left & Right")
		{
			translateVector.y = 0;

			Vector3 vel = (Vector3)gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.y = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if ((string)GetProperty("Movement Directions").value == "Up & Down")
		{
			translateVector.x = 0;

			Vector3 vel = (Vector3)gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.x = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if ((string)GetProperty("Movement Directions").value == "Up/Down, Left/Right")
		{
			// Four-way mode keeps only the stronger axis, and a tie keeps y. For example, (0.4,
			// -0.3) becomes (0.4, 0).
			if (Mathf.Abs(translateVector.x) > Mathf.Abs(translateVector.y))
			{
				translateVector.y = 0;
			}
			else
			{
				translateVector.x = 0;
			}
		}

		// Worked value: x = 0.3 and Speed 0.5 give 0.15, then 1.5 after this step.
		translateVector *= 10;

		if ((bool)GetProperty("Affects Orientation").value)
			UpdateAngle();

		if ((string)GetProperty("Movement Directions").value == "None")
		{
			translateVector = Vector3.zero;
		}

		// Without Physics the vector replaces the velocity outright. With Physics it is left for
		// FixedUpdate to apply as a force.
		if (!(bool)GetProperty("Physics").value)
			GetComponent<Rigidbody2D>().velocity = translateVector;
	}

	private void FixedUpdate()
	{
		if (!behaviorRunning)
		{
			return;
		}

		// Repeated at each physics step because forces and gravity act between Update calls. This
		// clamping runs while the behavior is running even if Active is off.
		if ((string)GetProperty("Movement Directions").value == "Left & Right")
		{
			Vector3 vel = (Vector3)gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.y = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}
		else if ((string)GetProperty("Movement Directions").value == "Up & Down")
		{
			Vector3 vel = (Vector3)gameObject.GetComponent<Rigidbody2D>().velocity;
			vel.x = 0;
			gameObject.GetComponent<Rigidbody2D>().velocity = vel;
		}

		// Uses the vector last computed in Update; while Active is off that vector is not
		// recomputed, so it is not applied.
		if((bool)GetProperty("Physics").value && (bool)GetProperty("Active").value)
			GetComponent<Rigidbody2D>().AddForce(translateVector);
	}
	#endregion

	public void SetSpeed(float f)
	{
		SetProperty("Speed", f);
	}
	public void SetDirections(string dir)
	{
		SetProperty("Movement Directions", dir);
	}
	public void SetAffectsOrientation(bool s)
	{
		SetProperty("Affects Orientation", s);
	}
	public void SetActive(bool b)
	{
		SetProperty("Active", b);
	}
	/// <summary>
	/// Conditions compare against the argument, so one condition can test for either state.
	/// </summary>
	public bool IsActive(bool b)
	{
		return ((bool)GetProperty("Active").value == b);
	}
	public bool DoesAffectOrientation(bool b)
	{
		return ((bool)GetProperty("Affects Orientation").value == b);
	}
	public bool IsSpeedGreaterThan(float f)
	{
		return ((float)GetProperty("Speed").value > f);
	}
	public bool IsSpeedLessThan(float f)
	{
		return ((float)GetProperty("Speed").value < f);
	}
	public bool IsDirections(string s)
	{
		// Exact, case-sensitive match against one of the list member strings.
		return (((string)GetProperty("Movement Directions").value == s) == true);
	}
}
