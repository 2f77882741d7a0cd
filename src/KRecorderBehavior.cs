/*
 * Records the path an object is moved along and replays it at runtime through its Rigidbody2D.
 * While RecordMovement is on, FixedUpdate samples the position whenever it has moved more than 0.1
 * units and redraws the LineRenderer. When recording is switched off, it writes the samples into
 * the hidden Path property as text, and an update of Path decodes them back into the positions
 * list. Starting runtime turns recording off, computes an offset from the object's current
 * position and starts playback, which FixedUpdate advances segment by segment at the Speed
 * property, looping or stopping at either end.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using System;

public class KRecorderBehavior : KBehavior {

	private KObject joinObj;

	/// <summary>
	/// Offset added to every recorded point in the relative modes: the current position minus the
	/// first point, so a replay begins where the object stands.
	/// </summary>
	private Vector3 startPosition;
	private Quaternion startRotation;

	private Vector3 startScale;
	private Transform originalParent;

	private LineRenderer lineRenderer;
	private Color pathColor;

	/// <summary>
	/// Progress along the current segment, from 0 to 1. pathIndex is the segment's first point, so
	/// its valid range is 0 to positions.Count - 2.
	/// </summary>
	private float waypointRatio = 0;
	private int pathIndex = 0;

	private bool playing = false;

	private Vector3 lastPosition;

	/// <summary>
	/// Whether the previous physics step was recording. The first recording step starts a new list,
	/// and the first non-recording step after it saves the path.
	/// </summary>
	private bool wasRecording;

	//positions run from - 0 to the distance moved
	private List<Vector3> positions;

	public KRecorderBehavior () : base()
	{
		
	}

	protected override void BehaviorSetup ()
	{
		
		// An existing LineRenderer is reused; only a newly added one gets the material loaded from
		// Resources.
		if (gameObject.GetComponent<LineRenderer> () == null) {
			lineRenderer = gameObject.AddComponent<LineRenderer> ();
			Material material = Resources.Load ("JointBehaviorLineMaterial", typeof(Material)) as Material;
			lineRenderer.material = material;
		}else{
			lineRenderer = gameObject.GetComponent<LineRenderer>();
		}

		attributeMask = BehaviorAttribute.AdditionalFunctionality | BehaviorAttribute.Logic;
		behaviorName = "Move Recorder";
		behaviorClassName = "KRecorderBehavior";
		version = new int[]{ 2, 0, 0 };

		AddCategoryIcon (behaviorClassName, "Behaviors/b_join.png");

		Dictionary<string,object> startPositionTypeOptions = new Dictionary<string,object>();
		startPositionTypeOptions.Add ("listMembers",new string[]{ "Relative","Absolute", "Relative Continuous"});

		Dictionary<string,object> endActionOptions = new Dictionary<string,object>();
		endActionOptions.Add ("listMembers", new string[]{ "Loop", "Stop" });

		// Absolute replays the recorded world coordinates. Relative shifts them to start at the
		// object's position when runtime begins, and Relative Continuous also recomputes that
		// shift each time the path loops.
		AddProperty ("StartPositionType", new KProperty ( KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_start_pos", "Absolute",startPositionTypeOptions));
		AddProperty ("EndActionType", new KProperty ( KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_end_act", "Loop",endActionOptions));

		Dictionary<string,object> joinSelection = new Dictionary<string,object>();
		joinSelection.Add ("useSceneObjects", true);
		joinSelection.Add ("removeSelf", true);
		joinSelection.Add ("removeParent", true);

		AddProperty ("RecordMovement", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName,"lbl_dsp_rec_move",false));
		AddProperty ("ShowPathPlay", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName,"lbl_dsp_show_run_path",false));
		Dictionary<string,object> sliderOptions = new Dictionary<string,object>();
		sliderOptions.Add ("lowerBound", -5.0f);
		sliderOptions.Add ("upperBound", 5.0f);
		sliderOptions.Add ("stepSize", 0.1f);
		sliderOptions.Add ("units", "m/s");

		// Negative speeds replay the path backwards.
		AddProperty ("Speed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed",1.0f,sliderOptions));

		// Holds the text written by EncodePath; it is hidden from the inspector and filled only
		// when recording stops.
		AddProperty ("Path", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_path",null));
		GetProperty("Path").showInInspector = false;

		Dictionary<string,object> pathWidthOptions = new Dictionary<string,object>();
		pathWidthOptions.Add ("lowerBound", 0.01f);
		pathWidthOptions.Add ("upperBound", 0.1f);
		pathWidthOptions.Add ("stepSize", 0.01f);
		pathWidthOptions.Add ("units","m");

		AddProperty ("PathWidth", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_path_width",0.01f,pathWidthOptions));
		AddProperty ("PathColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color",Color.blue));

	}

	public void DrawLine(){
		if (positions == null) {
			return;
		}
		Vector3[] lnPositions = positions.ToArray ();
		lineRenderer.sortingLayerName = "Lines";
		lineRenderer.startColor = (Color)GetProperty ("PathColor").value;
		lineRenderer.endColor = (Color)GetProperty ("PathColor").value;
		// The width slider runs from 0.01 to 0.1 and is multiplied by 10, giving a drawn width of
		// 0.1 to 1.
		lineRenderer.startWidth = (float)GetProperty ("PathWidth").value * 10;
		lineRenderer.endWidth = (float)GetProperty ("PathWidth").value * 10; 
		lineRenderer.positionCount = lnPositions.Length;
		for(int i = 0; i < lnPositions.Length; i++) {
			// Recorded points are world positions, so they are drawn as they are in Absolute mode
			// and while recording; otherwise they are shifted by startPosition.
			if(GetProperty ("StartPositionType").value.ToString () == "Absolute" || (bool)GetProperty("RecordMovement").value){
				lineRenderer.SetPosition(i, lnPositions[i]);
			}else{
				lineRenderer.SetPosition(i, lnPositions[i] + startPosition);
			}
		}
	}

	protected override void RuntimeToggledLogic ()
	{

		//reset the record movement when the game begins, the initial position will be recorded
		SetProperty ("RecordMovement", false);

		if (!behaviorRunning) {

			lineRenderer.enabled = true;

			playing = false;
			pathIndex = 0;
			waypointRatio = 0;

		}else{

			// Without a recorded path, starting runtime leaves playing false and the object does
			// not move.
			if (positions == null) {
				return;
			}

			if (positions.Count == 0) {
				return;
			}

			if ((bool)GetProperty ("ShowPathPlay").value) {
				lineRenderer.enabled = true;
			}else{
				lineRenderer.enabled = false;
			}

			// For example, an object at (3,1,0) with a first point of (1,1,0) gives an offset of
			// (2,0,0), so a relative replay begins exactly at (3,1,0).
			startPosition = transform.position - positions [0];
			DrawLine ();

			playing = true;
			pathIndex = 0;
			waypointRatio = 0;

		

			// A kinematic body is switched to dynamic with gravity scale 0 so it is not pulled
			// down while MovePosition drives it.
			if (GetComponent<Rigidbody2D> ().isKinematic) {
				gameObject.GetComponent<Rigidbody2D> ().isKinematic = false;
				gameObject.GetComponent<Rigidbody2D> ().gravityScale = 0;
			}
				
		}

	}

	private void FixedUpdate(){
		if (playing) {

			if (positions == null) {
				return;
			}

			// Playback needs at least one segment, which means two points.
			if (positions.Count < 2) {
				return;
			}

			float segmentLength = 1f;

			Vector3 forwardLine = Vector3.one;

			// The current segment is measured in the direction of travel; only its length is used
			// below.
			if ((float)GetProperty ("Speed").value < 0) {
				if (pathIndex >= 0) {
					forwardLine = positions [pathIndex] - positions [pathIndex + 1];
				}
			} else {
				if (positions.Count > 1) {
					forwardLine = positions [pathIndex + 1] - positions [pathIndex];
				}

			}

			segmentLength = forwardLine.magnitude;

			// With speed 1, a 0.02 s step and a segment 0.2 long, the ratio grows by 0.02 * 1 /
			// 0.2 * 10 = 1, one whole segment per step. Dividing by the length keeps the travel
			// speed the same on short and long segments.
			waypointRatio += Time.deltaTime * (float)GetProperty ("Speed").value / segmentLength * 10;

			// A large step can cross several segments, hence the loop. Going past the last
			// segment, at index Count - 2, either stops playback or restarts from the first
			// segment.
			while (waypointRatio > 1) {
				waypointRatio--;
				pathIndex++;
				if (pathIndex > positions.Count - 2) {
					if ((string)GetProperty ("EndActionType").value == "Stop") {
						playing = false;
						pathIndex = 0;
						return;
					} else {
						pathIndex = 0;
						if ((string)GetProperty ("StartPositionType").value == "Relative Continuous") {
							startPosition = transform.position - positions [0];
							DrawLine ();
						}

					}
				}
			}
			// Backward travel mirrors the forward case. Stepping before segment 0 stops playback
			// or wraps to the last segment, and in Relative Continuous mode the offset is
			// re-anchored at the second-to-last point.
			while (waypointRatio < 0) {
				waypointRatio++;
				pathIndex--;
				if (pathIndex < 0) {
					if ((string)GetProperty ("EndActionType").value == "Stop") {
						playing = false;
						pathIndex = 0;
						return;
					} else {
						pathIndex = positions.Count - 2; 
						if ((string)GetProperty ("StartPositionType").value == "Relative Continuous") {
							startPosition = transform.position - positions [positions.Count - 2];
							DrawLine ();
						}


					}
				}
			}
				
			// The rigidbody is moved for physics, and the transform is also set directly so the
			// new position applies at once.
			if (GetProperty ("StartPositionType").value.ToString () == "Absolute"){
				GetComponent<Rigidbody2D> ().MovePosition(Vector3.Lerp (positions[pathIndex], positions[pathIndex + 1], waypointRatio));
				transform.position = Vector3.Lerp (positions[pathIndex], positions[pathIndex + 1], waypointRatio);
			} else {

				GetComponent<Rigidbody2D> ().MovePosition(startPosition +
					Vector3.Lerp(positions[pathIndex], positions[pathIndex + 1], waypointRatio));

				//for debugging; see movement in real-time
				transform.position = startPosition +
					Vector3.Lerp(positions[pathIndex], positions[pathIndex + 1], waypointRatio);
			}

		} else {


			// Before playback the offset follows the object, so a relative path drawn later starts
			// at its current position.
			if (positions != null && positions.Count > 0) {
				startPosition = transform.position - positions [0];
			}
				
		}

		if ((bool)GetProperty ("RecordMovement").value) {
			if (!wasRecording) {
				lastPosition = transform.position;
				wasRecording = true;
				positions = new List<Vector3> ();
				lastPosition = transform.position;
				positions.Add (transform.position);

				DrawLine ();
			}

			// A new sample is taken only after the object has moved more than 0.1 units from the
			// last one, which keeps consecutive points apart.
			if ((transform.position - lastPosition).magnitude > 0.1f) {
				lastPosition = transform.position;
				positions.Add (transform.position);

				DrawLine ();
			}

		}else{
			// The path is saved once, on the first step after RecordMovement turns off.
			if (wasRecording) {
				wasRecording = false;
				DrawLine ();
				SetProperty ("Path", EncodePath (positions));
			}
		}

	}

	public override void PropertyUpdated(string propertyName){
		
		if (propertyName == "PathColor") {
			pathColor = (Color)GetProperty ("PathColor").value;
			DrawLine ();
		}
		if (propertyName == "RecordMovement") {
			
		}
		// A null Path leaves the current positions as they are.
		if (propertyName == "Path" && GetProperty ("Path").value != null) {
			positions = DecodePath ((string)GetProperty ("Path").value);
		}
		if (propertyName == "PathWidth") {	
			lineRenderer.startWidth = (float)GetProperty ("PathWidth").value * 10;
			lineRenderer.endWidth = (float)GetProperty ("PathWidth").value * 10; 
		}

	}

	/// <summary>
	/// Each point becomes "x,y,z|" in the invariant culture, e.g. (1, 2.5, 0) gives "1,2.5,0|", so
	/// the decimal separator is always a dot.
	/// </summary>
	public string EncodePath(List<Vector3> path){

		string encodedString = string.Empty;
		foreach (Vector3 translation in path) {
			encodedString = encodedString + translation.x.ToString (CultureInfo.InvariantCulture) + "," + translation.y.ToString (CultureInfo.InvariantCulture) + "," + translation.z.ToString (CultureInfo.InvariantCulture);
			encodedString = encodedString + "|";
		}

		return encodedString;

	}

	public List<Vector3> DecodePath(string str){
		
		string[] path = str.Split ('|');

		List<Vector3> dispVectors = new List<Vector3> ();

		// Every point ends with '|', so the split leaves an empty last element that the loop
		// skips; an empty string yields an empty list.
		for (int i = 0; i < path.Length - 1; i++) {

			string[] value = path [i].Split (',');


			dispVectors.Add (new Vector3(float.Parse (value[0], CultureInfo.InvariantCulture.NumberFormat), float.Parse (value [1],CultureInfo.InvariantCulture.NumberFormat),float.Parse (value [2],CultureInfo.InvariantCulture.NumberFormat)));


		}
		return dispVectors;
	}

	public void JoinTo(KSceneObject obj){

		SetProperty ("Join To", obj);

	}

	public void UnJoin(){

		SetProperty ("Join To", null);

	}

	protected override void OnBehaviorRemoved ()
	{
		// Removal destroys the LineRenderer, including one that was already there before setup,
		// and clears the join.
		Destroy (gameObject.GetComponent<LineRenderer>());
		UnJoin ();
		gameObject.GetComponent<KSceneObject> ().AllowNewDuplication = true;
	}

}
