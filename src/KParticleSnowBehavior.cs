/*
 * Attaches a snow particle prefab to the owning object and maps editable properties onto it.
 * BehaviorSetup registers the properties and actions, then creates the prefab as a named child or
 * reuses an existing one, so particlePrefab is set before PropertyUpdated runs. PropertyUpdated
 * turns changes into start colour, emission on or off, emission rate and sorting order. Selecting
 * the object saves the emission flag and plays a one-second preview; deselecting stops it unless
 * the behavior is running and restores the flag.
 */
using UnityEngine;
using System;

public class KParticleSnowBehavior : KParticleBaseBehavior
{
	/// <summary>
	/// Emission state recorded by "Active" or at selection and restored on deselection.
	/// </summary>
	private bool emissionEnabled;
	public string prefabName = "Particles/Prefabs/Snow_1";
	/// <summary>
	/// Emission rate reached when the "Number Of Particles" slider is at 100.
	/// </summary>
	int maxParticles = 300;
	
	protected override void BehaviorSetup()
	{
		base.BehaviorSetup();
		
		attributeMask = KBehavior.BehaviorAttribute.Sounds;
		
		behaviorName = "Snow Particle Effect";
		behaviorClassName = "KParticleSnowBehavior";
		version = new int[]{2,0,0};
		
		AddCategoryIcon(behaviorName,"Behaviors/b_snow.png");
	
        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.white));
        // The slider value is read as a percentage of maxParticles; see the "Number Of Particles"
        // case.
        AddProperty("Number Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,	behaviorName,"lbl_dsp_num_part",	50f));
        AddAction("SetNumberOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,	behaviorName,"lbl_dsp_set_num_part",50f));
        // Hidden from the inspector and grouped under "Position"; its value is never read here,
        // since any update only re-sorts.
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
			particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);          
			// transform.Find only searches children of this object, so the instance is parented to
			// it and found by the check above; it follows the object.
			particlePrefab.transform.parent = gameObject.transform;
			particlePrefab.name = behaviorName;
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

			case "Number Of Particles":
			{
				if(particlePrefab)
				{
					// The default 50 gives 50 / 100 × 300 = 150 particles per second; 100 gives
					// 300 and 0 stops new particles.
					float rate = (float)GetProperty("Number Of Particles").value/100.0f;
					rate=rate * maxParticles;
					if (particlePrefab != null) 
					{
						ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
						// Unlike the other cases, this one reads the root ParticleSystem without
						// checking that it exists.
						var emission = system.emission;
						emission.rateOverTime = rate;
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
		// Gives each renderer under the prefab the owner's sorting order plus one, so the snow
		// draws in front within its sorting layer; with no Renderer on the owner nothing changes.
		Renderer[] renderers = particlePrefab.GetComponentsInChildren<Renderer>();

		foreach( Renderer r in renderers)
			if(gameObject != null)
				if(gameObject.GetComponent<Renderer>() != null) 
					r.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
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
	/// Stops the preview unless the behavior is running, then restores the flag saved at selection
	/// or by "Active"; before either it writes false.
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
	
	public void SetNumberOfParticles(float f)
	{
		SetProperty ("Number Of Particles", f);
	}
	
	public void SetEffectActive(bool val)
	{
		SetProperty ("Active", val);
	}
	
	public void SetColor(Color c)
	{
		SetProperty ("Color", c);
	}
}
