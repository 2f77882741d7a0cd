/*
 * Spins the object's Rigidbody2D at a set rate while the behavior is running and its Active
 * property is true. BehaviorSetup registers Active, speed in rpm and direction, with actions and
 * conditions that read or change them, and caches the Rigidbody2D. FixedUpdate converts speed to
 * degrees per second and applies it with MoveRotation on each physics step. The speed slider works
 * on a square-root scale through SpeedMathFunc.
 */
using UnityEngine;
using System.Collections.Generic;

public class KRotateBehavior : KBehavior {

	private Rigidbody2D rigidbody2D;

	public KRotateBehavior () : base()
	{
	}

	protected override void BehaviorSetup ()
	{
		this.behaviorName = "Rotate";
		this.attributeMask = BehaviorAttribute.AdditionalFunctionality;
		this.behaviorClassName = "KRotateBehavior";
		this.version = new int[]{ 2, 0, 0 };

		AddCategoryIcon (this.behaviorName, "Behaviors/b_rotate.png");

		//Properties
		//ACTIVE-----------------------------------------------------------------
		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, this.behaviorName, "lbl_dsp_active",true));

		//Actions
		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, this.behaviorName, "lbl_dsp_set_active",true));

		//Conditions
		AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, this.behaviorName, "lbl_dsp_active",null));
		//SPEED-----------------------------------------------------------------
		Dictionary<string,object> sliderOptions = new Dictionary<string, object>();
		sliderOptions.Add ("lowerBound", 1.0f);
		// 22.36 squared is about 500 and 1 squared is 1, which match the clamps in IncreaseSpeed
		// and DecreaseSpeed.
		sliderOptions.Add ("upperBound", 22.36f);
		sliderOptions.Add ("stepSize", 0.01f);
		sliderOptions.Add ("units", "rpm");
		// Names the method below, which maps between a slider position and rpm.
		sliderOptions.Add ("mathFunc", "SpeedMathFunc");


		//Properties
		AddProperty("speed", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_rpm",60f,sliderOptions));

		//Actions
		AddAction("SetSpeed", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_set_rpm",60f,sliderOptions));

		//Conditions
		AddCondition("IsSpeedGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_rpm_gr",null,sliderOptions));
		AddCondition("IsSpeedLessThan", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_rpm_ls",null,sliderOptions));

		//Actions
		AddAction("IncreaseSpeed", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_inc_rpm",60f,sliderOptions));
		AddAction("DecreaseSpeed", new KProperty(KProperty.KPropertyGUI.Slider, this.behaviorName, "lbl_dsp_dec_rpm",60f,sliderOptions));

		//DIRECTION--------------------------------------------------------------
		Dictionary<string,object> listOptions = new Dictionary<string, object>();
		listOptions.Add ("listMembers", new string[]{ "Counter Clockwise","Clockwise"});

		//Properties
		AddProperty("direction", new KProperty(KProperty.KPropertyGUI.List, this.behaviorName, "lbl_dsp_dir","Counter Clockwise",listOptions));

		//Actions
		AddAction("SetDirection", new KProperty(KProperty.KPropertyGUI.List, this.behaviorName, "lbl_dsp_set_dir","Counter Clockwise",listOptions));

		this.rigidbody2D = GetComponent<Rigidbody2D>();
	}


	//Math functions ------------------------------------------------------------

	public float SpeedMathFunc (float value, bool inverse){
		// Forward squares the slider value and rounds it to a whole rpm, e.g. 7.75 gives 60.06,
		// stored as 60; inverse takes the square root to place an rpm value back on the slider.
		if (inverse) {
			return Mathf.Sqrt (value);
		} else {
			return (float)Mathf.RoundToInt (Mathf.Pow (value, 2f));
		}
	}

	private void FixedUpdate() {
		
		if (behaviorRunning && (bool) GetProperty ("Active").value) {

			// Multiplying rpm by 6 (360 degrees / 60 seconds) gives degrees per second: 60 rpm is
			// 360°/s, or 7.2° per 0.02 s physics step.
			float speed = ((float)GetProperty ("speed").value) * 6;
			if(speed == 0){//do nothing when speed is zero
				return;
			}
			// Positive angles turn counterclockwise in Unity 2D, so Clockwise negates the rate.
			if ((string)GetProperty ("direction").value == "Clockwise") {
				speed *= -1;
			} 

			rigidbody2D.MoveRotation (rigidbody2D.rotation + speed * Time.fixedDeltaTime);
		}
	}
		
	//Custom Methods KBehavior Interface ----------------------------------------

	public void SetSpeed(float value){
		SetProperty ("speed", value);
	}

	public void SetDirection(string dir){
		SetProperty ("direction", dir);
	}

	public void SetActive(bool b){
		SetProperty ("Active", b);
	}

	public void IncreaseSpeed(float value){
		float speed = (float)GetProperty ("speed").value;
		speed += value;

		// Capped at 500 rpm, the square of the slider's upper bound.
		if (speed > 500f) {
			speed = 500f;
		}

		SetProperty ("speed", speed);
	}

	public void DecreaseSpeed(float value){

		float speed = (float)GetProperty ("speed").value;
		speed -= value;

		// Kept at 1 rpm or above, the square of the slider's lower bound.
		if (speed < 1f) {
			speed = 1;
		}
		SetProperty ("speed", speed);


	}

	/// <summary>
	/// True when Active equals b, so one condition serves both the active and the inactive check.
	/// </summary>
	public bool IsActive(bool b){
		return ((bool)GetProperty ("Active").value == b);
	}

	public bool IsSpeedGreaterThan(float f){
		return ((float)GetProperty ("speed").value > f);
	}

	public bool IsSpeedLessThan(float f){
		return ((float)GetProperty ("speed").value < f);
	}

}
