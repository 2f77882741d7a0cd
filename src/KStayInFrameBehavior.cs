/*
 * Keeps a scene object inside a play frame measured in screen pixels while the runtime is running.
 * The frame is computed one frame after the runtime starts, from the camera height, the
 * orientation and the environment manager's offsets, and Update does nothing until then. Each
 * Update either wraps the object to the opposite edge or clamps it inside the frame less the
 * padding, then stops, reflects or damps its Rigidbody2D velocity according to Reaction. Positions
 * go through the main camera or the scene UI camera, depending on the object's layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Ensures an object stays within the frame.
/// </summary>
public class KStayInFrameBehavior : KBehavior
{

	/// <summary>
	/// Camera found by name in BehaviorSetup; used for objects on layers other than 0, 11 and 12.
	/// </summary>
	GameObject sceneCamera;

	/// <summary>
	/// height and width are the frame size in pixels; offset and vertOffset are the left and bottom
	/// margins that place the frame on the screen.
	/// </summary>
	float height;
	float width;
	float offset;
	float vertOffset;
	Vector3 currentLocation;
	/// <summary>
	/// Set by DelayRuntimeInit; until then the frame fields are unset and Update returns early.
	/// </summary>
	bool inited;

	protected override void BehaviorSetup()
	{
		attributeMask = BehaviorAttribute.AdditionalFunctionality;
		behaviorName = "Stay In Frame";
		behaviorClassName = "KStayInFrameBehavior";
		version = new int[]{ 2, 0, 0 };
		AddCategoryIcon(behaviorName, "Behaviors/b_bound.png");
		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
		AddCondition("IsActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", null));

        Dictionary<string, object> reactionParams = new Dictionary<string, object>();
        reactionParams.Add("listMembers", new string[] { "Wrap Around", "Stop", "Reflect", "Collide" });
        // Reaction defaults to "Reflect"; any value other than "Wrap Around" takes the clamping
        // path in UpdatePosition.
        AddProperty("Reaction", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_react", "Reflect", reactionParams));
        AddAction("SetReaction", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_react", "Reflect", reactionParams));
        AddCondition("IsReaction", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_react", "Reflect", reactionParams));

        Dictionary<string, object> paddingParams = new Dictionary<string, object>();
        paddingParams.Add("lowerBound", 0.0f);
        paddingParams.Add("upperBound", 100.0f);
        paddingParams.Add("stepSize", 1.0f);
        paddingParams.Add("units", "px");
        // Padding is in pixels and shrinks the frame on every side in UpdatePosition; wrapping
        // ignores it.
        KProperty padding = new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_padding", 0f, paddingParams);
        AddProperty("Padding", padding);

        sceneCamera = GameObject.Find("Runtime Scene UI Camera");
    }
    
    protected override void RuntimeToggledLogic()
    {
        if(behaviorRunning)
        {
            // Only a switch into running starts the initialisation; stopping does not reset
            // inited.
            StartCoroutine(DelayRuntimeInit());
        }
    }

    IEnumerator DelayRuntimeInit()
    {
        // Waits one frame before reading the camera's pixel size.
        yield return null;

        float h = Camera.main.pixelHeight;
        float w = Camera.main.pixelWidth;
        height = h;
        // The frame width comes from the height and OrthMult, multiplied in landscape and divided
        // otherwise; for example, h = 1000 and OrthMult = 1.5 give 1500 in landscape.
        width = environmentManager.systemBehavior.Orientation.Equals("Landscape") ? h * environmentManager.OrthMult : h / environmentManager.OrthMult;
        // Half the screen width left over beside the frame: with w = 1920 and width = 1500, the
        // offset is 210.
        offset = Mathf.Clamp(w - width, 0, w - width)/2f;
        vertOffset = environmentManager.HeightOffset().y / 2f;

        inited = true;
    }

	private void WrapObject()
	{
		bool changed = false;

		// Layers 0, 11 and 12 are converted with the main camera, and all other layers with the
		// scene UI camera; the same choice is made when converting back.
		if (this.gameObject.layer == 0 ||
            this.gameObject.layer == 11 ||
            this.gameObject.layer == 12)
        {
            currentLocation = Camera.main.WorldToScreenPoint (this.transform.position);
		} 
        else
        {
            currentLocation = sceneCamera.GetComponent<Camera >().WorldToScreenPoint (this.transform.position);
		}

		// The object jumps by one frame width: with offset 210 and width 1500, x = 200 becomes
		// 1700, just inside the right edge at 1710.
		if(currentLocation.x < offset)
		{
			currentLocation.x += width;
			changed = true;
		}
		if(currentLocation.y < vertOffset)
		{
			// Vertical wrap moves by the frame height, the height less both vertOffset bands.
			currentLocation.y += height - 2f * vertOffset;
			changed = true;
		}
		if(currentLocation.x > width + offset)
		{
			currentLocation.x -= width;
			changed = true;
		}
		if(currentLocation.y > height - vertOffset) {
			currentLocation.y -= height - 2f * vertOffset;
			changed = true;
		}

		// The position is written back only when an edge was crossed, keeping the original depth
		// from the screen point.
		if (changed)
        {
			if (this.gameObject.layer == 0 || this.gameObject.layer == 11 || this.gameObject.layer == 12) {
				this.transform.position = Camera.main.ScreenToWorldPoint (currentLocation);
			} 
            else
            {
				this.transform.position = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint (currentLocation);
			}
		}

	}

	private void UpdatePosition(string reaction)
	{
        float padding = (float)GetProperty("Padding").value;
        bool changed = false;
		if (this.gameObject.layer == 0 || this.gameObject.layer == 11 || this.gameObject.layer == 12) 
        {
			currentLocation = Camera.main.WorldToScreenPoint (this.transform.position);
		} 
        else 
        {
			currentLocation = sceneCamera.GetComponent<Camera>().WorldToScreenPoint (this.transform.position);
		}

		Vector3 newVel = Vector3.zero;

		// Each edge clamps the position to the padded frame and reflects the body velocity about
		// that edge's normal, so only the component across the edge is reversed.
		if (currentLocation.x < offset + padding)
        {
            changed = true;
            currentLocation.x = offset + padding;
            newVel = Vector3.Reflect(this.GetComponent<Rigidbody2D>().velocity, Vector3.right);
        }
		if (currentLocation.y < padding + vertOffset) 
        {
            changed = true;
            currentLocation.y = padding + vertOffset;
            newVel = Vector3.Reflect(this.GetComponent<Rigidbody2D>().velocity, -Vector3.up);
        }
		if (currentLocation.x > width + offset - padding)
        {
            changed = true;
            currentLocation.x = width + offset - padding;
            newVel = Vector3.Reflect(this.GetComponent<Rigidbody2D>().velocity, -Vector3.right);
        }
		if (currentLocation.y > height - padding - vertOffset) 
        {
            changed = true;
            currentLocation.y = height - padding - vertOffset;
            newVel = Vector3.Reflect(this.GetComponent<Rigidbody2D>().velocity, Vector3.up);
        }

        // Velocity is changed only when an edge was hit and the object has a Rigidbody2D.
        if (changed)
        {
            if (this.gameObject.layer == 0 || this.gameObject.layer == 11 || this.gameObject.layer == 12)
            {
                this.transform.position = Camera.main.ScreenToWorldPoint(currentLocation);
            }
            else
            {
                this.transform.position = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(currentLocation);
            }

            if (this.gameObject.GetComponent<Rigidbody2D>() != null)
            {

                if (reaction.Equals("Stop"))
                {
                    // "Stop" also clears spin, whereas the other reactions keep the angular
                    // velocity.
                    this.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
                    this.GetComponent<Rigidbody2D>().angularVelocity = 0f;
                }
                else
                {
                    if (reaction.Equals("Collide"))
                    {
                        newVel *= .25f; //to lessen the blow
                    }
                    this.GetComponent<Rigidbody2D>().velocity = newVel;
                }
            }
        }
    }

	void Update()
	{
        // Nothing runs unless the runtime is active, the Active property is true, and the frame
        // has been measured.
        if (!behaviorRunning || !(bool)GetProperty("Active").value || !inited)
        {
            return;
        }

		string reaction  = (string)GetProperty ("Reaction").value;

		if (reaction.Equals ("Wrap Around")) 
        {
			WrapObject ();
		}
        else
        {
			UpdatePosition (reaction);
		}
	}

	//----------------------------------------------
	// Actions
	//----------------------------------------------

	public void SetActive(bool a)
	{
		SetProperty("Active", a);
	}

    public void SetReaction(string s)
    {
        SetProperty("Reaction", s);
    }

    //----------------------------------------------
    // Conditions
    //----------------------------------------------

    public bool IsActive(bool b)
	{
		return ((bool)GetProperty("Active").value == b);
	}

    public bool IsReaction(string s)
    {
        bool b = true;
        // True only when the stored reaction is exactly equal to s, with case counted.
        return (((string)GetProperty("Reaction").value).Equals(s) == b);
    }
}
