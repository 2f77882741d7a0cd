/*
 * Shows a counting timer as TextMeshPro text and exposes the elapsed seconds to a leaderboard.
 * BehaviorSetup registers properties and prepares the text component. PropertyUpdated applies each
 * property change to the text, colors, size and sort order. While running and Active, Update
 * advances the time field by the frame time, then reformats the text and resizes the bounds. The
 * time field is the shared value: the Value property seeds it, ResetTimer reloads it, the
 * comparison conditions read it, and LeaderboardValue returns it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class KTimerLabelBehavior : KBehavior, ILeaderboardDataSource
{
	private TextMeshPro textMeshPro;
	/// <summary>
	/// Elapsed timer value in seconds.
	/// </summary>
	private float time;
	static Dictionary<string, int> pa;
	#region Inherited methods from superclass
	public float LeaderboardValue()
	{
		return time;
	}

	protected override void BehaviorSetup()
	{
		// setup required variables
		behaviorName = "Timer Label";	// Name of this behavior
		attributeMask = BehaviorAttribute.ObjectBase;	// Mask of attributes to use for the behavior
		behaviorClassName = "KTimerLabelBehavior";	// Name of the class behavior controls
		this.version = new int[] { 2, 0, 0 };

		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon(behaviorName, "GUIElements/B_Timer.png");
		AddCategoryIcon("Position", "Behaviors/Position.png");

		// activate toggle:
		AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
		AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

		// text string container
		AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "0"));
		AddAction("SetTimer", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "0"));
		AddAction("ResetTimer", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_reset_time"));

		// color properties
		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.black));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.black));
		AddProperty("Color2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color2", Color.black));
		AddAction("SetColor2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color2", Color.black));

		// opacity info
		Dictionary<string, object> opacitySlider = new Dictionary<string, object>()
		{
			{ "lowerBound", 0f }, { "upperBound", 100f }, { "stepSize", 1f }
		};
		AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacitySlider));
		AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f, opacitySlider));

		// fonts
		Dictionary<string, object> fontList = new Dictionary<string, object>() { { "listMembers", GalnoVo.FontManager.I.newfontsNames } };

		// The default font is the first name in the font manager's list, so an empty list throws
		// here.
		KProperty fontProp = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_font", GalnoVo.FontManager.I.newfontsNames[0], fontList);
		fontProp.showInInspector = false;
		AddProperty("Font", fontProp);

		KProperty fontAction = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_font", GalnoVo.FontManager.I.newfontsNames[0], fontList);
		fontAction.showInInspector = false;
		AddAction("SetFont", fontAction);

		// font size
		AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", 7));
		AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_font_size", 7));

		// Stored as a Text property with an int default. PropertyUpdated parses it through
		// ToString, so either type works.
		KProperty depthProp = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
		depthProp.showInInspector = false;
		AddProperty("Depth Index", depthProp);
		AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

		// conditions
		AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
		AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));

		AddAction("ToggleTimer", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_toggle_time"));

		// add the component
		AddLabelComponent();
	}

	/// <summary>
	/// Reuses an existing TextMeshPro if the object has one and otherwise adds one. The vertex
	/// gradient is enabled so Color and Color2 can tint the top and bottom separately.
	/// </summary>
	private void AddLabelComponent()
	{
		textMeshPro = gameObject.GetComponent<TextMeshPro>();
		if (textMeshPro == null)
			textMeshPro = gameObject.AddComponent<TextMeshPro>();

		textMeshPro.font = GalnoVo.FontManager.I.newfonts[0];
		textMeshPro.enableVertexGradient = true;
		textMeshPro.richText = true;

		textMeshPro.colorGradient = new VertexGradient(Color.black);

		textMeshPro.maxVisibleCharacters = 1000;
		textMeshPro.alignment = TextAlignmentOptions.Center;
		textMeshPro.fontSize = 1;

		StartCoroutine(DelayAutoSize());
	}

	/// <summary>
	/// Waits until the end of the frame, then sizes the rect to the text's preferred width and
	/// height.
	/// </summary>
	IEnumerator DelayAutoSize()
	{
		yield return new WaitForEndOfFrame();
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);
	}

	public override void PropertyUpdated( string propertyName )
	{
		// Updates are ignored while the object is inactive in the hierarchy. The cases below start
		// coroutines, which Unity does not run on inactive objects.
		if(!gameObject.activeInHierarchy)
		{
			return;
		}
		switch( propertyName )
		{
			case "Value":
				// Text typed in the editor is parsed and written back as a float; SetProperty then
				// re-enters this case with the numeric value. Trailing '|' characters are stripped
				// before parsing, and text that does not parse counts as 0.
				if (GetProperty("Value").value.GetType() == typeof(string))
				{
					float parsedValue;
					string str = (string)GetProperty("Value").value;
					str = str.TrimEnd('|');
					if (float.TryParse(str, out parsedValue))
					{
						SetProperty("Value", parsedValue);
					}
					else
					{
						SetProperty("Value", 0f);
					}
				}
				// Setting Value also replaces the running time, which restarts the count from that
				// number.
				time = (float)GetProperty("Value").value;

				System.TimeSpan elapsed = System.TimeSpan.FromSeconds(time);
				// Minutes are folded into seconds. For example, 75.25 s gives Minutes 1, Seconds
				// 15 and Milliseconds 250, which shows as "75s:250ms".
				string ft = string.Format("{0:D2}s:{1:D3}ms", elapsed.Minutes * 60 + elapsed.Seconds, elapsed.Milliseconds);

				textMeshPro.text = ft;
				textMeshPro.maxVisibleCharacters = textMeshPro.text.Length;
				StartCoroutine(UpdateBounds());
				break;
			case "Color":
			case "Color2":
			case "Opacity":
				// Color fills the two top vertices and Color2 the two bottom ones. Opacity 0–100
				// becomes the alpha of both, so 40 gives 0.4.
				Color c1 = (Color)GetProperty("Color").value;
				Color c2 = (Color)GetProperty("Color2").value;

				float o = (float)GetProperty("Opacity").value;
				c1.a = o / 100f;
				c2.a = o / 100f;
				textMeshPro.colorGradient = new VertexGradient(c1, c1, c2, c2);
				break;
			case "Font":
				// No font switching currently
				break;
			case "Font Size":
				float fontSize;
				// Parsed from text so that int or float values both work, and the value is divided
				// by 10, so the default 7 becomes 0.7. A value that does not parse leaves the size
				// unchanged, but the bounds are still refreshed.
				if(float.TryParse(GetProperty("Font Size").value.ToString(), out fontSize))
				{
					textMeshPro.fontSize = fontSize / 10f;
				}
				StartCoroutine(UpdateBounds());
				break;
			case "Depth Index":
				int depthIndex;
				if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depthIndex))
				{
					// Clamped to 0–100. The Background layer then shifts it down by 1000, so 50
					// becomes -950, which sorts behind every non-background label in that range. A
					// KBaseBehavior must be on the same object.
					depthIndex = depthIndex > 100 ? 100 : depthIndex;
					depthIndex = depthIndex < 0 ? 0 : depthIndex;

					KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();
					if (baseBehavior.GetProperty("Layer") != null)
					{
						string layer = (string)baseBehavior.GetProperty("Layer").value;
						if (layer.Equals("Background"))
						{
							depthIndex -= 1000;
						}
					}
					this.textMeshPro.sortingOrder = depthIndex;
				}
				break;
		}
	}

	/// <summary>
	/// All resizing happens at once when the coroutine starts. The collider, if present, is given
	/// the text rect's size and centered. The final yield only ends the coroutine a frame later.
	/// </summary>
	IEnumerator UpdateBounds()
	{
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.rectTransform.sizeDelta.y);
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);

		BoxCollider2D bc = this.gameObject.GetComponent<BoxCollider2D>();
		if (bc != null)
		{
			bc.size = textMeshPro.rectTransform.sizeDelta;
			bc.offset = Vector3.zero;
		}
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// This format has no "s"/"ms" suffixes. For example, 5.5 s shows as "05:500".
	/// </summary>
	private void Update()
	{
		if(!behaviorRunning || !((bool)GetProperty("Active").value))
		{
			return;
		}

		// Frame-time accumulation with no upper limit. While Active is false the time stops but
		// keeps its value.
		time += Time.deltaTime;

		System.TimeSpan elapsed = System.TimeSpan.FromSeconds(time);
		string ft = string.Format("{0:D2}:{1:D3}", elapsed.Minutes * 60 + elapsed.Seconds, elapsed.Milliseconds);

		textMeshPro.text = ft;
		textMeshPro.maxVisibleCharacters = textMeshPro.text.Length;
		StartCoroutine(UpdateBounds());
	}

	#endregion


	/// <summary>
	/// The argument is parsed as a float. If it does not parse, every comparison returns false,
	/// including NotEqualTo.
	/// </summary>
	public bool LessThan(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return (time < rightValue);
		}
		return false;
	}
	public bool GreaterThan(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return (time > rightValue);
		}
		return false;
	}

	public bool EqualTo(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return (time == rightValue);
		}
		return false;
	}
	public bool NotEqualTo(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			return time != rightValue;
		}
		return false;
	}
	public void SetColor(Color c)
	{
		SetProperty("Color", c);
	}

	public void SetColor2(Color c)
	{
		SetProperty("Color2", c);
	}
	public void SetFont(string font)
	{
		SetProperty("Font", font);
	}
	public void SetOpacity(float f)
	{
		SetProperty("Opacity", f);
	}

	public void SetDepthIndex(string s)
	{
		SetProperty("Depth Index", s);
	}

	public void SetFontSize(float fs)
	{
		SetProperty("Font Size", fs);
	}

	public void SetActive(bool b)
	{
		SetProperty("Active", b);
	}

	/// <summary>
	/// Pauses or resumes counting by flipping Active. The accumulated time is kept either way.
	/// </summary>
	public void ToggleTimer()
	{
		bool b = (bool)GetProperty("Active").value;
		SetProperty("Active", !b);
	}

	/// <summary>
	/// Passes the raw string on. The Value case in PropertyUpdated parses it and stores it back as
	/// a float.
	/// </summary>
	public void SetTimer(string s)
	{
		SetProperty("Value", s);
	}

	public void ResetTimer()
	{
		// Reloads time from Value, which must already hold a float. The text is not redrawn until
		// the next Update.
		time = (float)GetProperty("Value").value;
	}
}
