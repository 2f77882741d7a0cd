/*
 * Shows a numeric score as TextMeshPro text on the object and offers it to leaderboards through
 * LeaderboardValue. BehaviorSetup registers the editable properties, actions and conditions,
 * creates the text component and sizes it. Actions and conditions read or write the "Value",
 * "Color", "Font Size" and other properties by name. PropertyUpdated pushes each changed property
 * onto the text component. BehaviorSetup must run first, because PropertyUpdated and UpdateBounds
 * use the component that it creates.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class KScoreLabelBehavior : KBehavior, ILeaderboardDataSource
{
	/// <summary>
	/// Set by AddLabelComponent during BehaviorSetup, and null before that.
	/// </summary>
	TextMeshPro textMeshPro;

	/// <summary>
	/// The cast needs "Value" to already hold a float. The registered default is the text "0",
	/// which PropertyUpdated converts to a float.
	/// </summary>
	public float LeaderboardValue()
	{
		return ((float)GetProperty("Value").value);
	}

	protected override void BehaviorSetup()
	{
		behaviorName = "Score Label";
		attributeMask = BehaviorAttribute.ObjectBase;
		behaviorClassName = "KScoreLabelBehavior";
		version = new int[] { 2, 0, 0 };

		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon(behaviorName, "GUIElements/B_Score.png");
		AddCategoryIcon("Position", "Behaviors/Position.png");

		// Starts as text; PropertyUpdated turns any string value into a float, so the conditions
		// and arithmetic actions can cast it.
		AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "0"));
		AddAction("SetValue", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "0"));

		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.black));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.black));

		AddProperty("Color2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color2", Color.black));
		AddAction("SetColor2", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color2", Color.black));

		// The property and its action share this 0–100 range. PropertyUpdated divides the value by
		// 100 to get alpha.
		Dictionary<string, object> slider = new Dictionary<string, object>();
		slider.Add("lowerBound", (float)0);
		slider.Add("upperBound", (float)100);
		slider.Add("stepSize", (float)1);
		AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", (float)100, slider));
		AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", (float)100, slider));

		Dictionary<string, object> fontlist = new Dictionary<string, object>();
		// The default is the first registered font name, so indexing [0] throws if FontManager has
		// no fonts.
		fontlist.Add("listMembers", GalnoVo.FontManager.I.newfontsNames);
		KProperty prop = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_font", GalnoVo.FontManager.I.newfontsNames[0], fontlist);
		prop.showInInspector = false;
		AddProperty("Font", prop);
		KProperty act = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_font", GalnoVo.FontManager.I.newfontsNames[0], fontlist);
		act.showInInspector = false;
		AddAction("SetFont", act);

		// Sizes are in tenths: PropertyUpdated divides by 10, so this default of 7 renders at 0.7.
		AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", 7));
		AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_font_size", 7));

		// Accepts any text. PropertyUpdated parses it and clamps it to 0–100 before using it as
		// the sorting order.
		KProperty depthIndexProperty = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
		depthIndexProperty.showInInspector = false;
		AddProperty("Depth Index", depthIndexProperty);
		AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

		// Every condition and the Add/Subtract actions take their operand as text and parse it as
		// a float at call time.
		AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls"));
		AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr"));
		AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq"));
		AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq"));
		AddAction("Add", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_add"));
		AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_sub"));

		AddLabelComponent();

		// StartCoroutine runs UpdateBounds synchronously up to its first yield, so the label and
		// any collider are sized before setup returns.
		StartCoroutine(UpdateBounds());

	}

	private void AddLabelComponent()
	{
		// Reuses a TextMeshPro component already on the object instead of adding a second one.
		textMeshPro = gameObject.GetComponent<TextMeshPro>();
		if (textMeshPro == null)
		{
			textMeshPro = gameObject.AddComponent<TextMeshPro>();
		}
		textMeshPro.font = GalnoVo.FontManager.I.newfonts[0];
		textMeshPro.enableVertexGradient = true;
		textMeshPro.richText = true;
		// Starts solid black on all four corners. A later change to Color, Color2 or Opacity
		// replaces this gradient.
		textMeshPro.colorGradient = new VertexGradient(Color.black);
		// A generous cap until the first "Value" update narrows it to the exact text length.
		textMeshPro.maxVisibleCharacters = 1000;
		textMeshPro.alignment = TMPro.TextAlignmentOptions.Center;
		textMeshPro.fontSize = .75f;
	}

	public override void PropertyUpdated(string propertyName)
	{
		// Changes made while the object is inactive are dropped. They take effect only when that
		// property is updated again while the object is active.
		if (!gameObject.activeInHierarchy)
			return;

		switch (propertyName)
		{
			case "Value":
				// Editor input arrives as a string. For example, "12.5" becomes 12.5f, and text
				// such as "abc" becomes 0f, so "Value" ends up a float either way.
				if (GetProperty("Value").value.GetType() == typeof(System.String))
				{
					float val;
					string newValStr = (string)GetProperty("Value").value;
					// A single trailing '|' is stripped before parsing, so input like "12|" still
					// becomes 12. Text that fails to parse counts as 0.
					newValStr = newValStr.TrimEnd("|"[0]);
					if (float.TryParse(newValStr, out val))
						SetProperty("Value", val);
					else
						SetProperty("Value", 0f);
				}

				// Shows the float's default string form, e.g. 12.5 shows as "12.5". The bounds are
				// then recomputed for the new width.
				string labelValue = GetProperty("Value").value.ToString();
				textMeshPro.text = labelValue;
				textMeshPro.maxVisibleCharacters = labelValue.Length;
				StartCoroutine(UpdateBounds());
				break;

			case "Color":
			case "Color2":
			case "Opacity":
				// All three properties are reread on any one change, so editing one keeps the
				// other two. Example: opacity 50 gives alpha 0.5 on both colors.
				Color color = (Color)GetProperty("Color").value;
				Color color2 = (Color)GetProperty("Color2").value;
				float opacity = (float)GetProperty("Opacity").value;
				color.a = opacity / 100;
				color2.a = opacity / 100;
				// Color fills the top two vertices and Color2 the bottom two, giving a vertical
				// gradient.
				textMeshPro.colorGradient = new VertexGradient(color, color, color2, color2);
				break;
			case "Font":
			case "Font Size":
				float fontsize = 0;
				// Both cases reapply the size from "Font Size". Example: "12" gives 1.2, and
				// unparsable text leaves the current size unchanged.
				if (float.TryParse(GetProperty("Font Size").value.ToString(), out fontsize))
				{
					textMeshPro.fontSize = fontsize / 10;
				}
				StartCoroutine(UpdateBounds());
				break;
			case "Depth Index":

				int depthIndex;
				if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depthIndex))
				{
					// Clamps to 0–100, e.g. "150" becomes 100 and "-5" becomes 0. Text that isn't
					// an integer leaves the sorting order untouched.
					depthIndex = depthIndex > 100 ? 100 : depthIndex;
					depthIndex = depthIndex < 0 ? 0 : depthIndex;

					// Assumes the object also has a KBaseBehavior; the Layer property on it
					// decides the offset below.
					KBaseBehavior gameObjectBehavior = GetComponent<KBaseBehavior>();

					if (gameObjectBehavior.GetProperty("Layer") != null)
					{
						string layer = (string)gameObjectBehavior.GetProperty("Layer").value;
						if (layer.Equals("Background"))
						{
							// Example: depth 50 on the Background layer becomes -950, which sorts
							// below every depth that other layers can have (0–100).
							depthIndex -= 1000;
						}
					}

					// then set the sorting layers.
					textMeshPro.sortingOrder = depthIndex;
				}

				break;
		}

	}

	/// <summary>
	/// Width is set from preferredWidth first, and height is measured afterwards, because
	/// preferredHeight depends on the width that the text wraps in. A BoxCollider2D, if present, is
	/// sized to match and centred on the object. The coroutine does all of its work before its only
	/// yield.
	/// </summary>
	System.Collections.IEnumerator UpdateBounds()
	{
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.rectTransform.sizeDelta.y);
		textMeshPro.rectTransform.sizeDelta = new Vector2(textMeshPro.preferredWidth, textMeshPro.preferredHeight);

		BoxCollider2D bc = gameObject.GetComponent<BoxCollider2D>();
		if (bc != null)
		{
			bc.size = textMeshPro.rectTransform.sizeDelta;
			bc.offset = Vector2.zero;
		}
		yield return new WaitForEndOfFrame();
	}

	#region Conditions

	/// <summary>
	/// Each condition compares the float "Value" with the parsed operand. Unparsable text makes
	/// every condition return false, including NotEqualTo. EqualTo uses exact float equality.
	/// </summary>
	public bool LessThan(string rightValueStr)
	{
		float rightValue;
		float leftvalue = (float)GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out rightValue))
			return (leftvalue < rightValue);

		return false;
	}

	public bool GreaterThan(string rightValueStr)
	{
		float rightValue;
		float leftvalue = (float)GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out rightValue))
			return (leftvalue > rightValue);

		return false;
	}

	public bool EqualTo(string rightValueStr)
	{
		float rightValue;
		float leftvalue = (float)GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out rightValue))
			return (leftvalue == rightValue);

		return false;
	}

	public bool NotEqualTo(string rightValueStr)
	{
		float rightValue;
		float leftvalue = (float)GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out rightValue))
			return (leftvalue != rightValue);

		return false;
	}

	#endregion

	#region Behavior Actions

	/// <summary>
	/// Example: Value 10 with "2.5" gives 12.5. Unparsable text leaves Value unchanged, and the
	/// same holds for Subtract and SetValue.
	/// </summary>
	public void Add(string rightValueStr)
	{
		float rightValue;
		float leftValue = (float)GetProperty("Value").value;
		float result = 0;

		if (float.TryParse(rightValueStr, out rightValue))
		{
			result = leftValue + rightValue;
			SetProperty("Value", result);
		}
	}

	public void Subtract(string rightValueStr)
	{
		float rightValue;
		float leftValue = (float)GetProperty("Value").value;
		float result = 0;

		if (float.TryParse(rightValueStr, out rightValue))
		{
			result = leftValue - rightValue;
			SetProperty("Value", result);
		}
	}

	public void SetValue(string rightValueStr)
	{
		float rightValue;
		if (float.TryParse(rightValueStr, out rightValue))
		{
			SetProperty("Value", rightValue);
		}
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
   /// <summary>
   /// Stored as a float; PropertyUpdated reads it back through ToString and parses it.
   /// </summary>
   public void SetFontSize(float fs)
   {
      SetProperty("Font Size", fs);
   }

   public void SetOpacity(float f)
	{
		SetProperty("Opacity", f);
	}

	/// <summary>
	/// Stored as raw text; parsing and clamping happen in PropertyUpdated.
	/// </summary>
	public void SetDepthIndex(string s)
	{
		SetProperty("Depth Index", s);
	}
	#endregion
}
