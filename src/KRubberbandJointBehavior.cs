/*
 * Joins this object to another scene object with a SpringJoint2D and draws a line between the two.
 * Setup finds or creates a child GameObject named from the class and behavior name that holds the
 * LineRenderer. It then registers the join target, elasticity (the joint distance), collision and
 * line appearance properties. PropertyUpdated creates, retargets or destroys the joint when "Join
 * To" changes, and pushes elasticity and collision changes to an existing joint; the public
 * actions only write those properties. Update redraws the line while it is enabled and, while
 * running, narrows it as the pair stretches past the separation recorded when running started.
 */
using UnityEngine;
using System.Collections.Generic;

public class KRubberbandJointBehavior : KBehavior {

	private KObject joinObj;
  /// <summary>
  /// Spring joint on this object that points at the join target; null while unjoined.
  /// </summary>
  private SpringJoint2D joint;
  private LineRenderer lineRenderer;
	private GameObject lineRendererHolder;

  /// <summary>
  /// Separation of the two objects when running starts; the baseline for the dynamic line width.
  /// </summary>
  private float originalDistance;
	#region BEHAVIOR METHODS

	protected override void BehaviorSetup() {
	  attributeMask = BehaviorAttribute.ObjectBase | BehaviorAttribute.Physics;
	  
	  if (environmentManager.IsMaker()) {
  	  // The count includes this component, so the second rubberband added to an object is named
  	  // "Rubberband 2".
  	  int counter = ThisObject.gameObject.GetComponents<KRubberbandJointBehavior>().Length;
  		behaviorName = "Rubberband " + counter;
	  }
    behaviorClassName = "KRubberbandJointBehavior";
    version = new int[]{2,0,0};

    // An existing holder with this name is reused when setup runs again, so each behavior keeps a
    // single line object, e.g. "KRubberbandJointBehavior Rubberband 2".
    if (transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)) == null) {
      lineRendererHolder = new GameObject();
      lineRendererHolder.transform.SetParent(transform);
      lineRendererHolder.transform.localPosition = Vector3.zero;
      lineRendererHolder.name = string.Format("{0} {1}", behaviorClassName, behaviorName);
      lineRenderer = lineRendererHolder.AddComponent<LineRenderer>();
      Material lineMat = Resources.Load("JointBehaviorLineMaterial", typeof(Material)) as Material;
      lineRenderer.material = lineMat;
    } else {
      lineRendererHolder = transform.Find(string.Format("{0} {1}", behaviorClassName, behaviorName)).gameObject;
      lineRenderer = lineRendererHolder.GetComponent<LineRenderer>();
    }

		AddCategoryIcon(behaviorClassName, "Behaviors/b_rubberband.png");

		Dictionary<string, object> DictAttrsObj = new Dictionary<string, object>();
    DictAttrsObj.Add("useSceneObjects", true);
    DictAttrsObj.Add("removeSelf", true);
    DictAttrsObj.Add("removeParent", true);
    DictAttrsObj.Add("allowNone", true);
    // The property and the JoinTo action share one attribute set, so both offer the same list of
    // objects; the property stores the chosen object's name.
    AddProperty("Join To", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, DictAttrsObj));
    AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, DictAttrsObj));
	  AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

    Dictionary<string, object> DictAttrsElasticity = new Dictionary<string, object>();
    DictAttrsElasticity.Add("lowerBound", 0.001f);
    DictAttrsElasticity.Add("upperBound", 5.0f);
    DictAttrsElasticity.Add("stepSize", .01f);
    DictAttrsElasticity.Add("units", "M");
    // Elasticity is applied as SpringJoint2D.distance, the rest length the spring pulls toward,
    // and is limited to 0.001 to 5.
    AddProperty("Elasticity", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_elasticity", 0.0f, DictAttrsElasticity));
    AddAction("SetElasticity", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_elasticity", 0.01f, DictAttrsElasticity));

    // These bounds are used by the PathWidth slider below.
    Dictionary<string, object> DictAttrsPathWidth = new Dictionary<string, object>();
    DictAttrsPathWidth.Add("lowerBound", 0.01f);
    DictAttrsPathWidth.Add("upperBound", 0.1f);
    DictAttrsPathWidth.Add("stepSize", .01f);
    DictAttrsPathWidth.Add("units", "m");
    AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
    AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));

	  AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", true));
	  AddProperty("DynamicWidth", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_dyn_width", true));
	  AddProperty("PathWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f, DictAttrsPathWidth));

	  Color defaultLineColor = new Color();
	  defaultLineColor.r = .40784314f;
	  defaultLineColor.g = .6784314f;
	  defaultLineColor.b = .26666668f;
	  defaultLineColor.a = 1f;
	  AddProperty("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", defaultLineColor));
	}

	/// <summary>
	/// On start the separation is recorded only if the line is to be shown and a joint exists;
	/// otherwise the line is hidden. On stop the line is shown again and the joint is removed, with
	/// DestroyImmediate outside play mode, where Unity does not allow Destroy.
	/// </summary>
	protected override void RuntimeToggledLogic() {
		if (behaviorRunning) {
		  if ((bool) GetProperty("ShowPathPlay").value && joint != null) {
  			lineRenderer.enabled = true;
  		  Vector3 vDistance = transform.position - joint.connectedBody.transform.position;
        originalDistance = vDistance.magnitude;
  		}
  		else {
  			lineRenderer.enabled = false;
  		}
		}
		else {
		  lineRenderer.enabled = true;
		  
		  if (joint != null) {
		    if (Application.isPlaying) { 
          Destroy(joint);
        }
        else {
          DestroyImmediate(joint);
        }
		    joint = null;
      }
		  
		}
	}

	/// <summary>
	/// The line is redrawn whenever it is enabled. While running with a joint, the connected body
	/// is made non-kinematic so the spring can move it. The widths DrawLine set are then replaced
	/// by the value computed here.
	/// </summary>
	void Update () {
	  if (behaviorRunning && lineRenderer.enabled) {
      DrawLine();
    }
    if (lineRenderer.enabled) {
      DrawLine();
    }
    if (behaviorRunning) {
      if (joint != null) {
        if (joint.connectedBody.isKinematic) {
          joint.connectedBody.isKinematic = false;
        }
	      Vector3 vDistance = transform.position - joint.connectedBody.transform.position;
        float newWidth = (float) GetProperty("PathWidth").value;
			  if ((bool) GetProperty("DynamicWidth").value) {
  	      // Example: PathWidth 0.05 and a starting separation of 2. At 3 the width becomes 0.05/2
  	      // = 0.025; at 10 it would be 0.05/9, which is clamped to 0.01. A pair closer than the
  	      // start keeps the full width.
  	      float dynWidth = vDistance.magnitude-originalDistance;
  	      if (dynWidth > 0) {
  	        newWidth /= 1+dynWidth;
  	        if (newWidth < 0.01f) {newWidth = 0.01f;}
  	      }
		    }
			  lineRenderer.startWidth = newWidth;
			  lineRenderer.endWidth = newWidth;
      }
    }
	}

	public void DrawLine() {

    // The target is looked up by its stored name on every call; if no object is found, the line
    // keeps its last shape. The widths set here are ten times PathWidth.
    KObject joinToObj = KBaseEnviromentManager.GetInstance().GetObject((string) GetProperty("Join To").value);
    if (joinToObj != null) {
	    lineRenderer.sortingLayerName = "Lines";
    	lineRenderer.positionCount = 2;
    	lineRenderer.startColor = (Color) GetProperty("PathColor").value;
      lineRenderer.endColor = (Color) GetProperty("PathColor").value;
      lineRenderer.startWidth = ((float) GetProperty("PathWidth").value)*10;
      lineRenderer.endWidth = ((float) GetProperty("PathWidth").value)*10;
    	lineRenderer.SetPosition(0, transform.position + new Vector3(0,0,5));
    	lineRenderer.SetPosition(1, joinToObj.transform.position + new Vector3(0,0,5));
    }
	}

	public override void PropertyUpdated(string propertyName) {

  	// A lookup that returns null hides the line and destroys the joint. Otherwise an existing
  	// SpringJoint2D whose connected body's GameObject compares equal to the target is reused. With
  	// no such match, the current joint is retargeted, or a new one is added if there is none.
  	if ((propertyName == "Join To") && (GetProperty("Join To") != null)) {
      KObject newObj = KBaseEnviromentManager.GetInstance().GetObject((string) GetProperty("Join To").value);
      if (newObj == null) {
        lineRenderer.enabled = false;
        if (Application.isPlaying) { 
          Destroy(joint);
        }
        else {
          DestroyImmediate(joint);
        }
        joint = null;
      }
      else {
        lineRenderer.enabled = true;
        SpringJoint2D[] springJoints = gameObject.GetComponents<SpringJoint2D>();
        
        foreach (SpringJoint2D sj in springJoints) {
          if ((sj.connectedBody != null) && (sj.connectedBody.gameObject == newObj)) {
            joint = sj;
          }
        }

        if (joint == null) {
          joint = gameObject.AddComponent<SpringJoint2D>();
        }
        joint.connectedBody = newObj.GetComponent<Rigidbody2D>();
        // The offset between the two local positions is divided by the target's scale to give the
        // anchor in the target's space: an offset of (2,1) with scale (2,2) gives (1,0.5).
        Vector3 vOffset = gameObject.transform.localPosition - newObj.transform.localPosition;
        vOffset.x /= newObj.gameObject.transform.localScale.x;
        vOffset.y /= newObj.gameObject.transform.localScale.y;
        joint.connectedAnchor = new Vector2(vOffset.x, vOffset.y);
        joint.distance = (float) GetProperty("Elasticity").value;
        joint.dampingRatio = 0.2f;
        joint.frequency = 2f;
        // Automatic distance is turned off so Unity does not replace the distance taken from
        // Elasticity.
        joint.autoConfigureDistance = false;
        joint.enableCollision = (bool) GetProperty("CollideConnected").value;
      }
    }
    
    // Changes made while no joint exists are not lost, because a later Join To reads both
    // properties when it sets up the joint.
    if ((propertyName == "Elasticity") && (joint != null)) {
      joint.distance = (float) GetProperty("Elasticity").value;
    }

    if ((propertyName == "CollideConnected") && (joint != null)) {
      joint.enableCollision = (bool) GetProperty("CollideConnected").value;
    }
  }

  public void SetCollideConnected(bool val) {
		SetProperty("CollideConnected", val);
	}
	
	public void SetElasticity(float val) {
    SetProperty("Elasticity", val);
  }

  /// <summary>
  /// These actions only write properties; the joint itself is changed only in PropertyUpdated.
  /// </summary>
  public void JoinTo(KSceneObject obj) {
		SetProperty("Join To", obj.name);
	}

	public void UnJoin() {
	  SetProperty("Join To", null);
	}

	/// <summary>
	/// Destroys any LineRenderer on this object and the holder child, clears the join target, and
	/// allows the scene object to be duplicated again.
	/// </summary>
	protected override void OnBehaviorRemoved() {
		Destroy(gameObject.GetComponent<LineRenderer>());
		Destroy(lineRendererHolder);
		UnJoin();
		gameObject.GetComponent<KSceneObject>().AllowNewDuplication=true;
	}

	#endregion BEHAVIOR METHODS
}
