/*
 * Shows editable text on its game object through a TextMeshPro component and exposes its look
 * (text, alignment, two gradient colours, opacity, font, font size, maximum width, depth) as
 * properties, actions and one condition. BehaviorSetup registers all of these, attaches or reuses
 * the TextMeshPro component and fits its bounds once. Every later change arrives as a property
 * name in PropertyUpdated, which reads the stored property values and pushes them into the
 * component. Changes to text, font size or maximum width also call UpdateBounds, which resizes the
 * rect and copies that size onto any BoxCollider2D on the same object.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using GalnoVo;

/// <summary>
//   this behavior uses TextMeshPro component to generate text representation
//				 - any adjusting need to be done through this behavior properties
/// </summary>

public class KLabelBehavior : KBehavior
{
    /// <summary>
    /// Set in AddLabelComponent during setup. PropertyUpdated and UpdateBounds dereference it
    /// without a null check, so they rely on setup having run first.
    /// </summary>
    TMPro.TextMeshPro textMeshPro;

    protected override void BehaviorSetup() 
	{
		behaviorName 		= "Label";
		attributeMask 		= BehaviorAttribute.ObjectBase;
		behaviorClassName	= "KLabelBehavior";
        version = new int[3] { 2, 0, 0 };

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon(behaviorName, "GUIElements/B_Text.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");

        Dictionary<string, object> textParameters = new Dictionary<string, object>();
		textParameters.Add("isMultiLine",true);
		
		// The Text property is stored in the "Appearance" category. It has no matching Set action
		// here because SetText and AppendText write it instead.
		AddProperty("Text",new KProperty(KProperty.KPropertyGUI.Text,"Text","lbl_dsp_text","Edit text in Appearance tab",textParameters));
		
		Dictionary<string, object> listParameters = new Dictionary<string, object>();
		listParameters.Add("listMembers",new string[3]{"Left","Center","Right"});
		
        AddProperty("Alignment", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_aligment", "Center", listParameters));
        AddAction("SetAlignment", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_aligment", "Center", listParameters));

		AddProperty("Color",new KProperty(KProperty.KPropertyGUI.Color,"Appearance","lbl_dsp_color",Color.black));
		AddAction("SetColor",new KProperty(KProperty.KPropertyGUI.Color,"Appearance","lbl_dsp_set_color",Color.black));

		AddProperty("Color2",new KProperty(KProperty.KPropertyGUI.Color,"Appearance","lbl_dsp_color2",Color.black));
		AddAction("SetColor2",new KProperty(KProperty.KPropertyGUI.Color,"Appearance","lbl_dsp_set_color2",Color.black));
        
        Dictionary<string, object> sliderParameters = new Dictionary<string, object>();
        sliderParameters.Add("lowerBound", 0.0f);
        sliderParameters.Add("upperBound", 100.0f);
        sliderParameters.Add("stepSize", 0.1f);

        AddProperty("Opacity",new KProperty(KProperty.KPropertyGUI.Slider,"Appearance","lbl_dsp_opacity", 100.0f,sliderParameters));
        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f, sliderParameters));

        AddProperty("Multiple Lines",new KProperty(KProperty.KPropertyGUI.Bool,behaviorName,"lbl_dsp_mul_line",true,null));
        AddAction("SetMultipleLines", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_mul_line", true, null));

        Dictionary<string, object> maxWidthParameters = new Dictionary<string, object>();
        maxWidthParameters.Add("lowerBound", 10.0f);
        maxWidthParameters.Add("upperBound", 500.0f);
        maxWidthParameters.Add("stepSize", 1.0f);
        maxWidthParameters.Add("units", "px");

        // The default of 10 is the slider's lower bound. UpdateBounds divides this value by 100,
        // so it becomes a width of 0.1 units.
        AddProperty("Max Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_max_width", 10.0f, maxWidthParameters));
        AddAction("SetMaxWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_max_width", 10.0f, maxWidthParameters));
        
		Dictionary<string, object> fontParameter = new Dictionary<string, object>();
		// The font list is taken from FontManager's names, and index 0 of that list is used as the
		// default for both the property and the action.
		fontParameter.Add("listMembers",FontManager.I.newfontsNames);

		KProperty fontProperty = new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_font",FontManager.I.newfontsNames[0],fontParameter);
		fontProperty.showInInspector = false;
		AddProperty("Font",fontProperty);
		KProperty fontActionProperty = new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_set_font",FontManager.I.newfontsNames[0],fontParameter);
		fontActionProperty.showInInspector = false;
        AddAction("SetFont",fontActionProperty);

        // This integer default is divided by 10 in PropertyUpdated, so the 7 becomes a TextMeshPro
        // size of 0.7.
        AddProperty("Font Size",new KProperty(KProperty.KPropertyGUI.Number,behaviorName,"lbl_dsp_font_size",7));
        AddAction("SetFontSize",new KProperty(KProperty.KPropertyGUI.Number,behaviorName,"lbl_dsp_set_font_size",7));

        KProperty depthIndexProperty = new KProperty(KProperty.KPropertyGUI.Text,"Position","lbl_dsp_depth",50);
        depthIndexProperty.showInInspector = false;
        AddProperty("Depth Index",depthIndexProperty);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

        AddAction("SetText",new KProperty(KProperty.KPropertyGUI.Text,behaviorName,"lbl_dsp_set_text"));
        AddAction("AppendText",new KProperty(KProperty.KPropertyGUI.Text,behaviorName,"lbl_dsp_app_text"));

        AddCondition("TextEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text_eq"));
        
        // The component must exist before UpdateBounds runs, because UpdateBounds reads its
        // preferred size.
        AddLabelComponent();
        StartCoroutine(UpdateBounds());
    }
	
	void AddLabelComponent()
	{
        // An existing TextMeshPro component is reused rather than duplicated. Its font, gradient
        // and size are then overwritten with fixed starting values in both cases.
        textMeshPro	= gameObject.GetComponent<TMPro.TextMeshPro>();
		if(textMeshPro == null)
		{
			textMeshPro = gameObject.AddComponent<TMPro.TextMeshPro>();
		}
		textMeshPro.font					= FontManager.I.newfonts[0];
        // Vertex gradients must be on for the colorGradient set from the Color and Color2
        // properties to be visible.
        textMeshPro.enableVertexGradient = true;
        textMeshPro.richText				= true;
		textMeshPro.colorGradient			= new TMPro.VertexGradient(Color.black);
		textMeshPro.maxVisibleCharacters 	= 1000;
		// This starting size differs from the 0.7 that the Font Size default would give. The mesh
		// stays at 0.75 until a Font Size update is applied.
		textMeshPro.fontSize 				= 0.75f;
	}
	
	public override void PropertyUpdated(string propertyName)
	{
		// A label that is inactive in the hierarchy ignores the update entirely. The property
		// keeps its new value, but the mesh shows it only after that property is updated again
		// while the object is active.
		if(!gameObject.activeInHierarchy)
		{
			return;
		}

		switch(propertyName)
		{
			case "Text":
                ApplyText((string)GetProperty("Text").value);
                StartCoroutine(UpdateBounds());
                break;

            case "Color":
			case "Color2":
			case "Opacity":
				// All three values are re-read whichever one changed, so the gradient always
				// reflects the current Color, Color2 and Opacity together.
				Color color1 = (Color)GetProperty("Color").value;
				Color color2 = (Color)GetProperty("Color2").value;

				float opacity = (float)GetProperty("Opacity").value;
				// Opacity runs from 0 to 100 on the slider. For example, 40 gives both colours an
				// alpha of 0.4, and any alpha already in the chosen colours is replaced.
				color1.a = opacity/100.0f;
				color2.a = opacity/100.0f;

				// TextMeshPro's VertexGradient takes top-left, top-right, bottom-left and
				// bottom-right, so Color fills the top edge and Color2 the bottom edge.
				textMeshPro.colorGradient = new TMPro.VertexGradient(color1,color1,color2,color2);
                break;

            case "Multiple Lines":
				break;

            case "Max Width":
                StartCoroutine(UpdateBounds());
                break;

            case "Font":
				textMeshPro.font = FontManager.I.newfonts[0];
				break;

			case "Font Size": 
				float fontSize;
				// Parsing the ToString form accepts both the integer default and the float passed
				// by SetFontSize. If parsing fails, the size is left unchanged but the bounds are
				// still refreshed.
				if(float.TryParse(GetProperty("Font Size").value.ToString(),out fontSize))
				{
					textMeshPro.fontSize = fontSize/10.0f;
				} 
                StartCoroutine(UpdateBounds());
                break;

			case "Alignment":
				string alignment = (string) GetProperty("Alignment").value;
				// Only "Left" and "Center" are matched exactly. Any other string, including
				// unexpected ones, falls through to right alignment.
				if(alignment.Equals("Left"))
				{
					textMeshPro.alignment = TMPro.TextAlignmentOptions.Left;
				}
				else if(alignment.Equals("Center"))
				{
					textMeshPro.alignment = TMPro.TextAlignmentOptions.Center;
				}
				else
				{
					textMeshPro.alignment = TMPro.TextAlignmentOptions.Right;
				}

				break;

			case "Depth Index":
				int index;
				if(GetProperty("Depth Index") != null && int.TryParse(GetProperty("Depth Index").value.ToString(),out index))
				{
					// The index is clamped to 0..100, so 150 becomes 100 and -5 becomes 0.
					index = index > 100 ? 100 : index;
					index = index < 0 ? 0 : index;
                    KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();
                    
					if(baseBehavior.GetProperty("Layer") != null)
					{
                        string layer = (string)baseBehavior.GetProperty("Layer").value;
                        if(layer.Equals("Background"))
						{
							// Background labels are shifted 1000 below the clamped range. For
							// example, depth 30 becomes sortingOrder -970, which draws below every
							// non-background label at 0..100.
							index -= 1000;
						}
					}
					
					textMeshPro.sortingOrder = index;
				}

				break;
		}
	}
	/// <summary>
	/// Sets the text of text mesh. Trailing "|" characters
	/// are removed; an empty text outside runtime shows a placeholder.
	/// </summary>
	/// <param name="text">Text to be set</param>
    private void ApplyText(string text)
	{
		// for cursor call
		text = text.TrimEnd('|');
        // for preview mode 
        if (!behaviorRunning && text == string.Empty)
        {
            // Only the displayed mesh text gets the placeholder. The Text property itself stays
            // empty, so Text() and TextEqualTo still see an empty string.
            textMeshPro.text = "no text";
        }
        else
        {
            // Because the trim happens only here, the stored Text property keeps any trailing '|'
            // characters that are not shown on screen.
            textMeshPro.text = text;
        }
	}
	
    /// <summary>
    /// All the sizing happens synchronously when StartCoroutine starts this routine. The routine
    /// then only waits for the end of the frame and finishes.
    /// </summary>
    IEnumerator UpdateBounds()
    {
        // This first pass narrows the width to the smaller of the text's preferred width and Max
        // Width/100. That changes the rect before the preferred height is read on the next line.
        textMeshPro.rectTransform.sizeDelta = new Vector2(Mathf.Min(textMeshPro.preferredWidth, (float)GetProperty("Max Width").value / 100f), textMeshPro.rectTransform.sizeDelta.y);
        // If min(preferred width, Max Width/100) is below 0.15, the width becomes 0.15; otherwise
        // it becomes the full Max Width/100. For example, Max Width 10 gives min ≤ 0.1, so the
        // width is 0.15. Max Width 200 with a preferred width of 1.2 gives width 2. The height is
        // always the preferred height.
        textMeshPro.rectTransform.sizeDelta = new Vector2(Mathf.Min(textMeshPro.preferredWidth, (float)GetProperty("Max Width").value / 100f) < 0.15f ? 0.15f : (float)GetProperty("Max Width").value / 100f, textMeshPro.preferredHeight);

        BoxCollider2D bc = gameObject.GetComponent<BoxCollider2D>();
        if (bc != null)
        {
            // The collider matches the label rect and is re-centred, so clicks or collisions
            // follow the text area after each resize.
            bc.size = textMeshPro.rectTransform.sizeDelta;
            bc.offset = Vector2.zero;
        }
        yield return new WaitForEndOfFrame();
    }

    public string Text()
	{
		return (string) GetProperty("Text").value;
	}

	public bool TextEqualTo(string text)
	{
		// The comparison is an exact, case-sensitive match against the stored property, not
		// against the trimmed text that is displayed.
		return ((string) GetProperty("Text").value).Equals(text);
	}

	public void SetText(string text)
	{
        SetProperty("Text", text);
	}

	public void AppendText(string text)
	{
		// The appended result is built from the stored value, so any trailing '|' characters
		// already stored remain between the old and new text.
		string localText = (string) GetProperty("Text").value;
        SetProperty("Text", localText + text);
	}

	public void SetAlignment(string alignment)
	{
	    SetProperty("Alignment",alignment);
	}

	public void SetFontSize(float fs)
	{
	    SetProperty("Font Size",fs);
	}

	public void SetColor(Color c)
	{
        SetProperty("Color", c);
	}

	public void SetColor2(Color c)
	{
        SetProperty("Color2", c);
	}
	
	public void SetMultipleLines(bool b)
	{
        SetProperty("Multiple Lines", b);
	}

    public void SetMaxWidth(float f)
    {
        // Values below 10 are raised to the slider's lower bound. There is no upper clamp here, so
        // values above 500 are stored as given.
        if(f < 10.0f)
        {
            f = 10.0f;
        }
        SetProperty("Max Width", f);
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
}
