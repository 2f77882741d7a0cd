/*
 * Ties another scene object to this one and can draw a line between them. During play, each
 * FixedUpdate makes the joined object kinematic and moves it so it keeps the offset and relative
 * angle it had when the join was captured, turning with this object's Z rotation. PropertyUpdated
 * resolves the "Join To" name into joinObj, and it captures strutVector, strutEulerZ and
 * childEulerZ only while the behavior is running. FixedUpdate then reads these three values.
 * UnJoin and an unresolved name both turn collision between the pair back on.
 */
using UnityEngine; 
using System.Collections.Generic; 
 
/// <summary>
/// Several joins can sit on one object; each keeps its own line holder, found by the name built
/// from behaviorClassName and behaviorName.
/// </summary>
public class KStrutBehavior : KBehavior 
{ 
	KObject joinObj;
	Vector3 startPosition;
	Quaternion startRotation;
	Vector3 startScale;
	Transform originalParent;

	LineRenderer lineRenderer;
	GameObject lineRendererHolder;
	
	/// <summary>
	/// Offset from this object's Position property to the joined object's Position, taken at join
	/// time.
	/// </summary>
	Vector3 strutVector;
	/// <summary>
	/// This object's Z angle at join time; FixedUpdate rotates strutVector by how far the angle has
	/// moved since then.
	/// </summary>
	float strutEulerZ;
	/// <summary>
	/// Joined object's Z angle relative to this object at join time, kept constant while joined.
	/// </summary>
	float childEulerZ;

	protected override void BehaviorSetup()  
	{ 
		attributeMask = KBehavior.BehaviorAttribute.MultipleAllowed | BehaviorAttribute.Visible; 
 
		//if I can get the number of scripts here, then add that number to the end of behavior 
		if (environmentManager.IsMaker ()) {
			// The name suffix is the count of KStrutBehavior components now on the object, so two
			// joins give "Join 2" for the newer one. Outside the maker, behaviorName is not set
			// here.
			int numberIndex = ThisObject.gameObject.GetComponents<KStrutBehavior> ().Length;
			behaviorName = "Join " + numberIndex;
		} 
		behaviorClassName = "KStrutBehavior"; 
		version = new int[]{2, 0, 0}; 

		// An existing holder child with the same name is reused, so a repeated setup does not add
		// a second line renderer.
		if (transform.Find (string.Format ("{0} {1}", behaviorClassName, behaviorName)) == null) {
			lineRendererHolder = new GameObject ();
			lineRendererHolder.transform.parent = this.gameObject.transform;
			lineRendererHolder.transform.localPosition = Vector3.zero;

			lineRendererHolder.name = string.Format ("{0} {1}", behaviorClassName, behaviorName);
			lineRenderer = lineRendererHolder.AddComponent<LineRenderer> ();

			Material material = (Resources.Load ("JointBehaviorLineMaterial", typeof(Material))) as Material;
			lineRenderer.material = material;
		} else {
			lineRendererHolder = transform.Find (string.Format ("{0} {1}", behaviorClassName, behaviorName)).gameObject;
			lineRenderer = lineRendererHolder.GetComponent<LineRenderer> ();
		}

		AddCategoryIcon ("KStrutBehavior", "Behaviors/b_join.png");

		Dictionary<string, object> joinData = new Dictionary<string, object> ();
		joinData.Add ("useSceneObjects", true);
		joinData.Add ("removeSelf", true);
		joinData.Add ("removeParent", true);
		joinData.Add ("allowNone", true);
		// joinData is passed as the options of the list editor, both for the property and for the
		// JoinTo action.
		AddProperty("Join To", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinData));
		AddAction("JoinTo", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_join", null, joinData));
		AddAction("UnJoin", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_unjoin"));

		AddAction("SetShowJoint", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", true)); 

		Dictionary<string, object> widthData = new Dictionary<string, object>();
		widthData.Add ("lowerBound", 0.01f);
		widthData.Add ("upperBound", 0.1f);
		widthData.Add ("stepSize", 0.01f);
		widthData.Add ("units", "m");
		AddProperty("CollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_collide_connected", false));
		AddAction("SetCollideConnected", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_collide_connected"));
		AddProperty("ShowPathPlay", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_joint", false));
		// The slider runs from 0.01 to 0.1; DrawLine multiplies the value by 10.
		AddProperty("PathWidth", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_join_width", 0.01f, widthData));

		AddProperty("PathColor", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_join_color", Color.blue));
	} 

	protected override void RuntimeToggledLogic() 
	{ 
		// While playing, the line shows only if ShowPathPlay is on and a join has been captured.
		if (behaviorRunning) {
			if ((bool)GetProperty("ShowPathPlay").value && joinObj != null) {
				lineRenderer.enabled = true;
			} else {
				lineRenderer.enabled = false;
			}
		} else {
			if (joinObj != null) {
				lineRenderer.enabled = true;
				joinObj = null;
			}
		}
	} 

	public void DrawLine () {
		// The target is looked up again by name on every call, so the line follows a renamed or
		// replaced object only through the "Join To" value.
		KObject objToGetTo = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
		if (objToGetTo != null) {
			lineRenderer.positionCount = 2;
			lineRenderer.startColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.endColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.startWidth = (float)GetProperty ("PathWidth").value * 10;
			lineRenderer.endWidth = (float)GetProperty ("PathWidth").value * 10;

			lineRenderer.SetPosition(0, transform.position);
			lineRenderer.SetPosition(1, objToGetTo.gameObject.transform.position);
		}
	}

	void FixedUpdate() {
		if (behaviorRunning) {
			if (joinObj != null) {
				// Making the target kinematic keeps physics from fighting the position written
				// below.
				joinObj.GetComponent<Rigidbody2D> ().isKinematic = true;

				// Example: strutVector (1,0,0) captured at 0°, strut now at 90°, gives newVec
				// (0,1,0).
				Vector3 newVec = Quaternion.AngleAxis (transform.eulerAngles.z - strutEulerZ, Vector3.forward) * strutVector;

				joinObj.transform.localPosition = (Vector3)GetComponent<KBaseBehavior>().GetProperty ("Position").value + newVec;
				// Example: child at 30° when joined to a strut at 0° gives childEulerZ 30; with
				// the strut at 90° the child is set to 120°.
				joinObj.transform.rotation = Quaternion.AngleAxis (childEulerZ + transform.eulerAngles.z, Vector3.forward);

				// The new position is written back to the target's Position property so it agrees
				// with its transform.
				joinObj.gameObject.GetComponent<KBaseBehavior> ().SetProperty ("Position", joinObj.transform.localPosition);
			}
		} else {
			
		}

		if (lineRenderer.enabled) {
			DrawLine ();
		}
	}

	public override void PropertyUpdated(string propertyName) { 
		if (GetProperty ("Join To")!= null) {
			KObject objToGetTo = KBaseEnviromentManager.GetInstance ().GetObject ((string)GetProperty ("Join To").value);
			// A null or unknown name clears the join and turns collision with the old target back
			// on.
			if (objToGetTo == null) {
				if (joinObj != null) {
					Physics2D.IgnoreCollision (GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), false);
				}

				joinObj = null;
				lineRenderer.enabled = false;
				return;

			} else {
				lineRenderer.enabled = (bool)GetProperty("ShowPathPlay").value;
			}

			// When not playing, only line visibility is updated; the join itself is captured at
			// play time.
			if (!behaviorRunning) {
				return;
			}

			joinObj = objToGetTo;

			// Any property change during play re-captures the offset and angles from the current
			// poses.
			strutVector = (Vector3)joinObj.gameObject.GetComponent<KBaseBehavior> ().GetProperty ("Position").value - (Vector3)this.gameObject.GetComponent<KBaseBehavior> ().GetProperty ("Position").value;
			strutEulerZ = transform.eulerAngles.z;
			childEulerZ = joinObj.gameObject.transform.eulerAngles.z - strutEulerZ;

			// Collision ignoring is applied when CollideConnected or the target changes.
			if (joinObj != null && (propertyName.Equals ("CollideConnected") || propertyName.Equals ("Join To"))) {
				// CollideConnected false means the two colliders ignore each other. Changes to
				// other properties leave the ignore setting alone.
				Physics2D.IgnoreCollision (GetComponent<Collider2D>(), joinObj.GetComponent<Collider2D>(), !(bool)GetProperty ("CollideConnected").value); 
			}

			startScale = objToGetTo.gameObject.transform.localScale;
		}
	}

	public void JoinTo(KSceneObject obj) {
		SetProperty("Join To", obj.name);
	}
	public void UnJoin() {
		// Collision is restored with the object currently named, before the name is cleared.
		KObject objToGetTo = KBaseEnviromentManager.GetInstance().GetObject((string)GetProperty("Join To").value);
		if (objToGetTo != null) {
			Physics2D.IgnoreCollision (GetComponent<Collider2D>(), objToGetTo.GetComponent<Collider2D>(), false);
		}
		joinObj = null;

		SetProperty ("Join To", null);
	}

	public void SetCollideConnected(bool val) {
		SetProperty ("CollideConnected", val);
	}

	public void SetShowJoint(bool val) {
		SetProperty ("ShowPathPlay", val);
	}

	/// <summary>
	/// The line renderer and its holder are destroyed first, then the join is released.
	/// </summary>
	protected override void OnBehaviorRemoved() {
		Destroy (gameObject.GetComponent<LineRenderer>());
		Destroy (lineRendererHolder);

		UnJoin();
		gameObject.GetComponent<KSceneObject> ().AllowNewDuplication = true;
	}
} 
