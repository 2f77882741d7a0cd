/*
 * Attaches a smoke particle prefab to the owning object and maps editable properties onto it.
 * BehaviorSetup registers the properties and actions, then creates the prefab as a child named
 * after the behavior or reuses an existing one, so particlePrefab is set before PropertyUpdated
 * runs. PropertyUpdated turns each change into emission, local offset, rotation, horizontal scale,
 * start colour or sorting order on that prefab. Selecting the object saves the emission flag and
 * plays a one-second preview; deselecting stops it unless the behavior is running and restores the
 * flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class KParticleSmokeBehavior : KParticleBaseBehavior
{
	/// <summary>
	/// Emission state recorded by "Active" or at selection and written back on deselection.
	/// </summary>
	private bool emissionEnabled;
	public string  prefabName = "Particles/Prefabs/Smoke_1";
	public KDirection flowDirection = KDirection.Left;
	/// <summary>
	/// Scales the Width slider after it is divided by 1000; see the "Width" case for a worked
	/// value.
	/// </summary>
	float sliderMultiplier = 3.0f;


	protected override void BehaviorSetup()
	{
		base.BehaviorSetup();
		
		attributeMask = KBehavior.BehaviorAttribute.Sounds;
		
		behaviorName = "Smoke Particle Effect";
		behaviorClassName = "KParticleSmokeBehavior";
		version = new int[]{2,0,0};
		
		AddCategoryIcon(behaviorName,"Behaviors/b_smoke.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        // The same map object is passed to both the Offset property and the SetOffset action.
        Dictionary<string, object> offsetStickyMap = new Dictionary<string, object>();
        offsetStickyMap.Add("display", "Position");
        offsetStickyMap.Add("update_rate_x", 0.01f);
        offsetStickyMap.Add("update_rate_y", 0.01f);
        AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0.0f, 0.0f, 0.0f), offsetStickyMap));
        AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0.0f, 0.0f, 0.0f), offsetStickyMap));
        AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle,	behaviorName,"lbl_dsp_flow_dir", 90.0f));
        AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle,	behaviorName,"lbl_dsp_set_flow_dir",	90.0f));
        AddProperty("Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8.0f));
        AddAction("SetWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8.0f));

        // Grouped under "Position" and hidden from the inspector; its text value is never read
        // here, since any update only triggers a re-sort.
        KProperty depthProperty = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depthProperty.showInInspector = false;
        AddProperty("Depth Index", depthProperty);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

        KObject thisObject = ThisObject;
		
		Vector3 pos = Vector3.zero;
		
		if(thisObject)
			pos = thisObject.gameObject.transform.position;
		
		// Check that we don't already have one of these
		if( transform.Find(behaviorName) == null )
		{    
			// Renaming and parenting the instance lets the Find check reuse it on a later setup
			// instead of creating a second copy.
			particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);          
			particlePrefab.transform.parent = gameObject.transform;
			particlePrefab.layer = gameObject.layer;
			particlePrefab.name = behaviorName;
			ResetFlowDirection();
            // Sorting order is set only on creation; a reused child keeps its order until "Depth
            // Index" changes.
            UpdateSortOrder();
        }
		else
		{
			particlePrefab = transform.Find(behaviorName).gameObject;
		}
	}


	public override void  PropertyUpdated( string propertyName)
	{
		base.PropertyUpdated(propertyName);
		
		// A null name skips this step and falls through to the switch's default case.
		if(propertyName != null)
			if(GetProperty(propertyName) != null)
				ApplyPropertyToMembersIfNecessary( propertyName, GetProperty(propertyName).value);
		
		switch(propertyName)
		{
			case "Color":
			{
				
				if(particlePrefab)
				{
					ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
					if(system)
					{
                        var main = system.main;
						main.startColor = (Color)GetProperty("Color").value;
					}
				}
				
			}
			break;
			
			case "Active":
			{
				if(particlePrefab)
				{
					ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
					bool enabled = (bool)GetProperty("Active").value;

					// Run or stop happens only when the root carries a ParticleSystem; without one
					// nothing is started or stopped.
					if(system)
					{
                        // The emission module is a struct whose setters write into the system, so
                        // it never has to be assigned back.
                        var emission = system.emission;
                        emission.enabled = enabled;
                        emissionEnabled = enabled;
                        if(enabled)
                            {
                                RunParticleSystemRecursively();
                            }
                            else
                            {
                                StopParticleSystemRecursively();
                            }
					}
				}
			}
			break;

			case "Offset":
			{
				if(particlePrefab)
				{
					Vector3 _offset = (Vector3)GetProperty("Offset").value;
					// Applied as a local position, so the offset is relative to the owning object.
					if (particlePrefab != null) particlePrefab.transform.localPosition = _offset;
				}
			}
			break;
			
			
			
			case "Flow Direction":
			{
				ResetFlowDirection();
			}
			break;

			case "Width":
			{
				if(particlePrefab)
				{
					// The default 8 gives 8 / 1000 × 3 = 0.024 as the X scale; Y and Z keep their
					// current values.
					float val = (float)GetProperty("Width").value/1000.0f;
					val=val*sliderMultiplier;


					if (particlePrefab != null) 
					{
						Vector3 scale = particlePrefab.transform.localScale;
						scale.x = val;
						particlePrefab.transform.localScale = scale;
					}
				}
			}
			break;

			case "Depth Index":
				UpdateSortOrder();
			break;
			
			default:
			break;
		}
	}

	private void UpdateSortOrder()
	{
		// Gives every renderer under the prefab the owner's sorting order plus one, so owner order
		// 4 becomes 5 and the smoke draws in front within its sorting layer; with no Renderer on
		// the owner nothing changes.
		Renderer[] renderers = particlePrefab.GetComponentsInChildren<Renderer>();

		foreach( Renderer r in renderers)
			if(gameObject != null)
				if(gameObject.GetComponent<Renderer>() != null) 
					r.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
	}
	
	private void ResetFlowDirection()
	{
		float newDir = (float)GetProperty("Flow Direction").value;
		// Tilts 90 degrees about X, then turns about Z by the angle plus 90; the default 90 gives
		// a 180-degree turn.
		particlePrefab.transform.localRotation = Quaternion.AngleAxis(newDir + 90.0f, Vector3.forward) * Quaternion.Euler(90.0f , 0.0f, 0.0f);
	}

    protected override void OnBehaviorRemoved()
    {
        base.OnBehaviorRemoved();
    }

    /// <summary>
    /// Saves the emission flag before the preview so that OnObjectDeselected can put it back.
    /// </summary>
    public void OnObjectSelected()
	{
		if (particlePrefab != null)
		{
			ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
			if(system)
			{
                var emission = system.emission;
                emissionEnabled = emission.enabled;
            }
		}
		PlayParticleSystemRecursivelyOnce();
	}

	public void PlayParticleSystemRecursivelyOnce( )
	{
		RunParticleSystemRecursively();
		// Invoke finds the method by its name, so this string must stay equal to InterimStop's
		// name.
		Invoke("InterimStop", 1.0f);
	}
	
	void InterimStop()
	{
		// Leaves the systems playing if the behavior started running during the preview second.
		if(!behaviorRunning)
		{
			StopParticleSystemRecursively();
		}
	}
	
	public void StopParticleSystemRecursively()
	{
		if (particlePrefab != null)
		{
			ParticleSystem[] particleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
			
			foreach (ParticleSystem system in particleSystems)
			{
				system.Stop();
			}
		}
	}

	/// <summary>
	/// Stops the preview unless the behavior is running, and restores the emission flag captured by
	/// OnObjectSelected or set by "Active"; without either that flag is false.
	/// </summary>
	public void OnObjectDeselected()
	{
		if(!behaviorRunning)
			StopParticleSystemRecursively();
		if (particlePrefab != null)
		{
			ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
			if(system)
			{
                var emission = system.emission;
                emission.enabled = emissionEnabled;
			}
		}
	}
	
	public void RunParticleSystemRecursively()
	{
		if (particlePrefab != null)
		{
			ParticleSystem[] particleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
			
			foreach (ParticleSystem system in particleSystems)
			{
				system.Play();
			}
		}
	}
	
	public void SetEffectActive(bool val)
	{
		SetProperty ("Active", val);
	}
	
	public void SetFlowDirection(float dir)
	{
		SetProperty ("Flow Direction", dir);
	}
	
	/// <summary>
	/// Like the other setters, goes through SetProperty instead of touching the particle systems
	/// directly.
	/// </summary>
	public void SetWidth(float f)
	{
		SetProperty ("Width", f);
	}
	
	public void SetColor(Color c)
	{
		SetProperty ("Color", c);
	}
	
	public void SetOffset(Vector3 _offset)
	{
		SetProperty ("Offset", _offset);
	}


}
