/*
 * Gives the object a trail by keeping a child instance of the "Materials/Trail" prefab and driving
 * its TrailRenderer from properties. BehaviorSetup finds an existing child by name or instantiates
 * and parents a new one. Running setup again therefore reuses the child instead of adding another.
 * PropertyUpdated maps color, widths, length and glow onto the renderer. OnBehaviorRemoved
 * destroys the child.
 */
using UnityEngine;

public class KTrailEffectBehavior : KBehavior
{
	GameObject trail;
	TrailRenderer trailRenderer;

	#region Inherited methods from superclass

	protected override void BehaviorSetup()
	{
		// Required variables
		this.attributeMask = KBehavior.BehaviorAttribute.Sounds;	// Mask of attributes to use for the behavior
		this.behaviorName = "Trail Effect";	// Name of this behavior
		this.behaviorClassName = "KTrailEffectBehavior";	// Name of the class behavior controls
		this.version = new int[] { 2, 0, 0 };

		AddCategoryIcon(behaviorName, "Behaviors/b_trail.png");

		// Set color of trail
		AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.red));
		AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.red));

		// Set length of trail
		AddProperty("Length", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_lenght", 50.0f));
		AddAction("SetLength", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_length", 50.0f));

		// Set width of trail's start
		AddProperty("Start Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_start_width", 100.0f));
		AddAction("SetStartWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_start_width", 100.0f));

		// Set width of trail's end
		AddProperty("End Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_end_width", 0.0f));
		AddAction("SetEndWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_end_width", 0.0f));

		// Toggle Glow
		KProperty glowProp = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false);
		AddProperty("Glow", glowProp);
		// The child name, "KTrailEffectBehavior Trail Effect", is the lookup key that ties an
		// existing trail to this behavior.
		if (transform.Find(behaviorClassName + " " + behaviorName) == null)
		{
			trail = Instantiate(Resources.Load("Materials/Trail"), gameObject.transform.position, gameObject.transform.rotation) as GameObject;
			trail.transform.SetParent(this.transform);
			trail.name = behaviorClassName + " " + behaviorName;
			trailRenderer = trail.GetComponent<TrailRenderer>();
		}
		else
		{
			trail = transform.Find(behaviorClassName + " " + behaviorName).gameObject;
			trailRenderer = trail.GetComponent<TrailRenderer>();
		}
	}

	public override void PropertyUpdated( string propertyName )
	{
		switch( propertyName )
		{
		case "Color":
			Color trailColor = (Color)GetProperty("Color").value;
			// Material changes are made only while playing, where reading material gives the
			// renderer its own material instance.
			if(Application.isPlaying)
				trailRenderer.material.SetColor("_TintColor", trailColor);
			break;
		case "Start Width":
			Vector3 sbounds = Vector3.one;
			if( gameObject.GetComponent<Renderer>() )
				sbounds = (gameObject.GetComponent<Renderer>().bounds.size);
			// The base width is the larger of the renderer bounds' x and y, or 1 without a
			// renderer, times the property divided by 10. For example, bounds of 2×1 with Start
			// Width 100 give 2 × 10 = 20.
			trailRenderer.startWidth = sbounds.x > sbounds.y ? sbounds.x : sbounds.y;
			trailRenderer.startWidth *= (float)GetProperty("Start Width").value/10f;
			break;
		case "End Width":
			Vector3 ebounds = Vector3.one;
			if( gameObject.GetComponent<Renderer>() )
				ebounds = (gameObject.GetComponent<Renderer>().bounds.size);
			trailRenderer.endWidth = ebounds.x > ebounds.y ? ebounds.x : ebounds.y;
			trailRenderer.endWidth *= (float)GetProperty("End Width").value/10f;
			break;
		case "Length":
			// The trail lifetime in seconds is Length / 100, so the default 50 gives 0.5 s.
			trailRenderer.time = (float)GetProperty("Length").value/100f;
			break;
		case "Glow":
			if(Application.isPlaying)
			{
				if((bool)GetProperty("Glow").value)
				{
					// Glow switches to an additive shader with the swoosh texture. Turning it off
					// returns to alpha blending with the particle texture.
					trailRenderer.material.mainTexture = Resources.Load("Materials/Swoosh01") as Texture;
					trailRenderer.material.shader = Shader.Find("Particles/Additive");
				}
				else
				{
					trailRenderer.material.mainTexture = Resources.Load("Materials/particle01") as Texture;
					trailRenderer.material.shader = Shader.Find("Particles/Alpha Blended");
				}
			}
			break;
		}
	}
	#endregion

	public void SetLength(float f)
	{
		SetProperty("Length", f);
	}
	public void SetStartWidth(float f)
	{
		SetProperty("Start Width", f);
	}
	public void SetEndWidth(float f)
	{
		SetProperty("End Width", f);
	}
	public void SetColor(Color c)
	{
		SetProperty("Color", c);
	}

	protected override void OnBehaviorRemoved()
	{
		// Removes the trail child along with the behavior.
		Destroy(trail);
	}

}
