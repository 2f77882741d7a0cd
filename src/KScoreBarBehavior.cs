/*
 * Shows a numeric Value held between Min Value and Max Value as a bar drawn by a child "Progress
 * Bar" canvas prefab, and reports that Value as a leaderboard source. Setup finds or creates the
 * child, points its canvas at a camera chosen by layer, and sizes a collider to a thin strip. It
 * then registers properties, actions and conditions. PropertyUpdated turns text numbers into
 * floats, clamps Value and redraws the bar, and also applies the colours, opacity and sorting
 * order. The conditions and Add and Subtract parse their argument as a float and compare it with,
 * or apply it to, Value.
 */
using UnityEngine;
using System.Collections.Generic;

public class KScoreBarBehavior : KBehavior, ILeaderboardDataSource
{
	private GameObject progressBarObject;

	/// <summary>
	/// Returns the stored Value cast to float; PropertyUpdated converts the text default "5" into a
	/// float.
	/// </summary>
	public float LeaderboardValue()
	{
		return (float) GetProperty("Value").value;
	}

	#region BEHAVIOR METHODS
	protected override void BehaviorSetup()
	{
		behaviorName = "Score Bar";
		attributeMask = BehaviorAttribute.ObjectBase;
		behaviorClassName = "KScoreBarBehavior";
        version = new int[]{2, 0, 0};

		// An existing child is reused when setup runs again, so an object gets only one bar. A new
		// one is parented, given this object's layer, and has its local transform reset.
		if (transform.Find("Progress Bar") == null)
		{
			progressBarObject = Instantiate(Resources.Load("Objects/2d Scene/ProgressBar")) as GameObject;
            progressBarObject.transform.parent = gameObject.transform;
            progressBarObject.layer = gameObject.layer;
			progressBarObject.transform.localScale = new Vector3(1, 1, 1);
			progressBarObject.transform.localPosition = new Vector3(0, 0, 0);
			progressBarObject.transform.localRotation = Quaternion.identity;
			progressBarObject.name = "Progress Bar";
		}
		else
		{
			progressBarObject = transform.Find("Progress Bar").gameObject;
		}

		KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();

		// On the "User Interface" layer the canvas uses the camera on the parent object; any other
		// layer uses the main camera. With no Layer property, no camera is set.
		if (baseBehavior.GetProperty("Layer") != null)
		{
			string layer = (string) baseBehavior.GetProperty("Layer").value;
			if (layer.Equals("User Interface"))
			{
				progressBarObject.GetComponent<Canvas>().worldCamera = transform.parent.GetComponent<Camera>();
			}
			else
			{
				progressBarObject.GetComponent<Canvas>().worldCamera = Camera.main;
			}
		}

		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon(behaviorName, "GUIElements/B_Lifemeter.png");
		AddCategoryIcon("Position", "Behaviors/Position.png");

		BoxCollider2D bc = gameObject.GetComponentInChildren<BoxCollider2D>();
	    if (bc == null)
	    {
	        bc = gameObject.AddComponent<BoxCollider2D>();
	    }
    	// The collider spans the full width and a tenth of the height: a scale of (4,2) gives a
    	// size of (4,0.2).
    	bc.size = new Vector3(transform.localScale.x, transform.localScale.y * .1f, 1);
    	bc.offset = Vector3.zero;

		// Min, max and value start as the text "0", "10" and "5", and PropertyUpdated replaces
		// them with floats.
		KProperty minKP = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_min", "0");
		AddProperty("Min Value", minKP);

		KProperty maxKP = new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_max", "10");
		AddProperty("Max Value", maxKP);

		AddProperty("Value", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", "5"));
		AddAction ("SetValue", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_value", "5"));

		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.cyan));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.cyan));

		AddProperty("BkgColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_bkg_color", Color.black));
		AddAction("SetBkgColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_bkg_color", Color.black));

		Dictionary<string,object> opacityAttr = new Dictionary<string, object>();
		opacityAttr.Add("lowerBound", 0.0f);
		opacityAttr.Add("upperBound", 100.0f);
		opacityAttr.Add("stepSize", 1.0f);

		AddProperty("Opacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacityAttr));
		AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f, opacityAttr));

		// The depth index defaults to 50, is hidden from the inspector, and is changed through
		// SetDepthIndex.
		KProperty depthIndexKP = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
		depthIndexKP.showInInspector = false;
		AddProperty("Depth Index", depthIndexKP);

		AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

		AddCondition("LessThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls"));
		AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr"));
		AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq"));
		AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq"));

		AddAction("Add", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_add"));
		AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_sub"));

        // Children, including inactive ones, are moved to this object's layer so the bar renders
        // with it.
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = gameObject.layer;
        }

	}

	public override void PropertyUpdated(string propertyName)
	{
		// Nothing is applied while the object is inactive, so values can stay as text until it
		// becomes active.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		switch (propertyName)
		{
			case "Max Value": 
			case "Min Value":
			case "Value":
				// Text input arrives as a string, sometimes ending in a "|" character; that
				// character is trimmed and the rest parsed to a float. Text that is not a number
				// counts as 0.
				if (GetProperty("Max Value").value.GetType() == typeof(string))
				{
					var val = 0.0f;
					string str = (string)GetProperty("Max Value").value;
					str = str.TrimEnd("|"[0]);

					if (float.TryParse(str, out val))
					{
						SetProperty("Max Value", val);
					}
					else
					{
						SetProperty("Max Value", 0f);
					}
				}
				if (GetProperty("Min Value").value.GetType() == typeof(string))
				{
					var val = 0.0f;
					string str = (string)GetProperty("Min Value").value;
					str = str.TrimEnd("|"[0]);

					if (float.TryParse(str, out val))
					{
						SetProperty("Min Value", val);
					}
					else
					{
						SetProperty("Min Value", 0f);
					}
				}

				var max = (float) GetProperty("Max Value").value;
				var min = (float) GetProperty("Min Value").value;

				if (GetProperty("Value").value.GetType() == typeof(string))
				{
					var val = 0.0f;
					string str = (string)GetProperty("Value").value;
					str = str.TrimEnd("|"[0]);

					if (float.TryParse(str, out val))
					{
						SetProperty("Value", val);
					}
					else
					{
						SetProperty("Value", 0f);
					}
				}

				// Clamping example: with a range of 0 to 10, 12 is stored as 10 and -3 as 0. The
				// bar is redrawn here only from a value that is already in range.
				var value = (float) GetProperty("Value").value;

				if (value > max || value < min)
				{
					value = (value > max) ? max : value;
					value = (value < min) ? min : value;
					SetProperty("Value", value);
				}
				else
				{
					var progressBar = progressBarObject.transform.GetChild(0).GetComponent<ProgressBar>();
					// The bar is drawn from the range above the minimum, so a value of 7 between 5
					// and 10 fills it 2/5.
					progressBar.RefreshUI(value - min, max - min);
				}

			break;
				
			case "Color":
            case "BkgColor":
            case "Opacity":
                // Opacity from 0 to 100 becomes an alpha from 0 to 1 (50 gives 0.5), applied to
                // both the fill colour and the canvas group. The bar's first child is the fill
                // image; the bar's own image is the background.
                var color = (Color) GetProperty("Color").value;
                var bkgColor = (Color) GetProperty("BkgColor").value;
                var opacity = (float) GetProperty("Opacity").value;
                color.a = opacity / 100;
     			var barCanvasGroup = progressBarObject.transform.GetChild(0).GetComponent<CanvasGroup>();
				barCanvasGroup.alpha = opacity / 100;
				var whiteBar = progressBarObject.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>();
				whiteBar.color = color;
				var bkgBar = progressBarObject.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
				bkgBar.color = bkgColor;
                break;
            case "Depth Index":
            	// The depth is parsed from its text form, clamped to 0 to 100, and lowered by 1000
            	// on the Background layer (50 becomes -950). A lower sorting order draws behind.
            	// Text that does not parse leaves the order unchanged.
            	int depthIndex = 0;
            	if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depthIndex))
                {
                	depthIndex = (depthIndex > 100) ? 100 : depthIndex;
                    depthIndex = (depthIndex < 0) ? 0 : depthIndex;

					KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();

                    if (baseBehavior.GetProperty("Layer") != null)
                    {
                        string layer = (string) baseBehavior.GetProperty("Layer").value;
                        if (layer.Equals("Background"))
                        {
                            depthIndex-=1000;
                        }
                    }
                    progressBarObject.GetComponent<Canvas>().sortingOrder = depthIndex;
                }
            break;
		}
	}

	/// <summary>
	/// The four conditions compare Value with the argument parsed as a float. If the argument is
	/// not a number, each of them returns false, including NotEqualTo.
	/// </summary>
	public bool LessThan (string rightValueStr)
	{
		float tempValue;
		float leftValue = (float) GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			return (leftValue < tempValue);
		} else
		{
			return false;
		}
	}

	public bool GreaterThan (string rightValueStr)
	{
		float tempValue;
		float leftValue = (float) GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			return (leftValue > tempValue);
		} else
		{
			return false;
		}
	}

	public bool EqualTo (string rightValueStr)
	{
		float tempValue;
		float leftValue = (float) GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			return (leftValue == tempValue);
		} else
		{
			return false;
		}
	}

	public bool NotEqualTo (string rightValueStr)
	{
		float tempValue;
		float leftValue = (float) GetProperty("Value").value;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			return (leftValue != tempValue);
		} else
		{
			return false;
		}
	}

	/// <summary>
	/// Adds the parsed argument to Value and leaves Value unchanged for text that is not a number;
	/// keeping the result in range is left to PropertyUpdated.
	/// </summary>
	public void Add (string rightValueStr)
	{
		float tempValue;
		float leftValue = (float) GetProperty("Value").value;
		float value = 0f;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			value = leftValue + tempValue;
			SetProperty("Value", value);
		}
	}

	public void Subtract (string rightValueStr)
	{
		float tempValue;
		float leftValue = 0f;
		// Value is read through ToString and parsed, so it also works while Value is still text:
		// "5" minus "2" gives 3. Unparseable Value counts as 0.
		float.TryParse(GetProperty("Value").value.ToString(), out leftValue);
		float value = 0f;
		if (float.TryParse(rightValueStr, out tempValue))
		{
			value = leftValue - tempValue;
			SetProperty("Value", value);
		}
	}

	/// <summary>
	/// Stores the raw text; conversion and clamping happen in PropertyUpdated's Value case.
	/// </summary>
	public void SetValue(string rightValueStr)
	{
		SetProperty("Value", rightValueStr);
	}


        public void SetColor(Color c)
        {
                SetProperty("Color", c);
        }

        public void SetBkgColor(Color c)
        {
                SetProperty("BkgColor", c);
        }

        public void SetOpacity(float f)
        {
                SetProperty("Opacity", f);
        }

        public void SetDepthIndex(string s)
        {
        	SetProperty("Depth Index", s);
        }

	#endregion
}
