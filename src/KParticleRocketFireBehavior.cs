/*
 * Attaches a rocket-fire particle prefab to the owning object and drives it from editable
 * properties. BehaviorSetup registers the properties and actions, then creates the prefab as a
 * child named after the behavior or reuses an existing child of that name, so particlePrefab is
 * set before PropertyUpdated runs. PropertyUpdated maps each changed property onto the prefab as
 * emission, local offset, rotation or start colour. Selecting the object saves the emission flag
 * and plays a one-second preview, and deselecting restores that flag.
 */
using UnityEngine;

public class KParticleRocketFireBehavior : KParticleBaseBehavior
{
	/// <summary>
	/// Emission state recorded by "Active" or at selection and written back on deselection; it is
	/// false until one of those runs.
	/// </summary>
	private bool emissionEnabled;
	public string prefabName = "Particles/Prefabs/Rocket_1";
	public KDirection flowDirection = KDirection.Left;

	protected override void BehaviorSetup()
	{
		base.BehaviorSetup();
		
		attributeMask = KBehavior.BehaviorAttribute.Sounds;

		behaviorName = "Rocket Fire Particle Effect";
		behaviorClassName = "KParticleRocketFireBehavior";
		version = new int[]{2,0,0};

		AddCategoryIcon(behaviorName,"Behaviors/b_rocket.png");

        // Each property is paired with an action of the same default, and these action names match
        // the setter methods at the end of the class.
        AddProperty("Active",            new KProperty(KProperty.KPropertyGUI.Bool,    behaviorName,"lbl_dsp_active",	 true  ));
        AddAction  ("SetEffectActive",   new KProperty(KProperty.KPropertyGUI.Bool,    behaviorName,"lbl_dsp_set_active",true  ));
        AddProperty("Offset",           new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName,"lbl_dsp_offset",	 new Vector3		(0.0f,0.0f,0.0f)  ));
        AddAction  ("SetOffset",          new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName,"lbl_dsp_set_offset",new Vector3		(0.0f,0.0f,0.0f)  ));
        AddProperty("Flow Direction",    new KProperty(KProperty.KPropertyGUI.Angle,	behaviorName,"lbl_dsp_flow_dir", 90.0f  ));
        AddAction  ("SetFlowDirection",   new KProperty(KProperty.KPropertyGUI.Angle,	behaviorName,"lbl_dsp_set_flow_dir",90.0f  ));

		KObject thisObject = ThisObject;

		Vector3 pos = Vector3.zero;

		if(thisObject)
			pos = thisObject.gameObject.transform.position;

		// Check that we don't already have one of these
		if( transform.Find(behaviorName) == null )
		{    
			// Renaming the instance to behaviorName and parenting it here is what lets the Find
			// check above reuse it on a later setup instead of creating a second copy.
			particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);          
			particlePrefab.transform.parent = gameObject.transform;
			particlePrefab.layer = gameObject.layer;
			particlePrefab.name = behaviorName;
			// Applies the stored flow direction at once; the reuse branch leaves the existing
			// child's rotation unchanged.
			ResetFlowDirection();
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
					
					// In this class the nested systems are started or stopped even when the root
					// has no ParticleSystem; only the emission flag depends on the root having
					// one.
					bool enabled = (bool)GetProperty("Active").value;
					if(system)
					{
                        // The emission module is a struct, but its setters write straight into the
                        // system, so it never has to be assigned back.
                        var emission = system.emission;
                        emission.enabled = enabled;
                        emissionEnabled = enabled;
					}
					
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
      break;

			case "Offset":
			{
		
				if(particlePrefab)
				{
					Vector3 _offset = (Vector3)GetProperty("Offset").value;
					if (particlePrefab != null) particlePrefab.transform.localPosition = _offset;
				}
			}
			break;
			
			case "Flow Direction":
			{
				ResetFlowDirection();
			}
			break;
			
			default:
			break;
		}
	}
	
	private void ResetFlowDirection()
	{
		float newDir = (float)GetProperty("Flow Direction").value;
		// Tilts the system 90 degrees about X, then turns it about Z by the angle plus 90; the
		// default of 90 gives a 180-degree turn.
		particlePrefab.transform.localRotation = Quaternion.AngleAxis(newDir + 90.0f, Vector3.forward) * Quaternion.Euler(90.0f , 0.0f, 0.0f);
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
		// Leaves the systems playing if the behavior started running during the one-second
		// preview.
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
	/// Stops the preview unless the behavior is running, then restores the emission flag saved when
	/// the object was selected or set by "Active".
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
                emission.enabled =  emissionEnabled;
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
	
	public void SetColor(Color c)
	{
		SetProperty ("Color", c);
	}
	
	public void SetOffset(Vector3 _offset)
	{
		SetProperty ("Offset", _offset);
	}

}
