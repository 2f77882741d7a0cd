/*
 * Attaches a star-trail particle prefab to the owning object and maps editable properties onto it.
 * BehaviorSetup registers the properties and actions, then creates the prefab as a child at the
 * owner's origin or reuses an existing child of that name, so particlePrefab is set before
 * PropertyUpdated runs. PropertyUpdated turns changes into emission on or off, local offset, a
 * swap between two particle shaders, and sorting order. Selecting the object saves the emission
 * flag and plays a one-second preview; deselecting stops it unless the behavior is running and
 * restores the flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class KParticleStarTrailBehavior : KParticleBaseBehavior
{
    /// <summary>
    /// Emission state recorded by "Active" or at selection and written back on deselection.
    /// </summary>
    private bool emissionEnabled;
    public string prefabName = "Particles/Prefabs/Star_Trail_1";

    protected override void BehaviorSetup()
    {
        base.BehaviorSetup();

        attributeMask = KBehavior.BehaviorAttribute.Sounds;

        behaviorName = "Star Trail Effect";
        behaviorClassName = "KParticleStarTrailBehavior";
        version = new int[] { 2, 0, 0 };

        AddCategoryIcon(behaviorName, "Behaviors/b_star.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        // The same map object is passed to both the Offset property and the SetOffset action.
        Dictionary<string, object> offsetStickyMap = new Dictionary<string, object>();
        offsetStickyMap.Add("display","Position");
        offsetStickyMap.Add("update_rate_x", 0.01f);
        offsetStickyMap.Add("update_rate_y", 0.01f);
        AddProperty("Offset",           new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName,"lbl_dsp_offset",	 new Vector3		(0.0f,0.0f,0.0f), offsetStickyMap  ));
        AddAction  ("SetOffset",        new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName,"lbl_dsp_set_offset",new Vector3		(0.0f,0.0f,0.0f), offsetStickyMap  ));
        // Registered without a matching action, unlike the other properties here.
        KProperty glowProperty = new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_glow", false);
        AddProperty("Glow", glowProperty);
        // Hidden from the inspector and grouped under "Position"; its value is never read, since
        // any update only re-sorts.
        KProperty depthProperty = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depthProperty.showInInspector = false;
        AddProperty("Depth Index", depthProperty);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

        KObject thisObject = ThisObject;

        Vector3 pos = Vector3.zero;

        if (thisObject)
            pos = thisObject.gameObject.transform.position;

        // Check that we don't already have one of these
        if (transform.Find(behaviorName) == null)
        {
            // Renaming and parenting the instance lets the Find check reuse it on a later setup
            // instead of creating a second copy.
            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            particlePrefab.transform.parent = gameObject.transform;
            // Once parented, the effect is placed exactly at the owner's origin whatever position
            // it was created at.
            particlePrefab.transform.localPosition = Vector3.zero;
            particlePrefab.layer = gameObject.layer;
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

    private void ResetParticlePosition()
    {
        // Puts the effect back on the owner's origin, which drops any value applied through
        // "Offset".
        particlePrefab.transform.localPosition = Vector3.zero;
    }

    public override void PropertyUpdated(string propertyName)
    {
        base.PropertyUpdated(propertyName);

        // A null name skips this step and falls through to the switch's default case.
        if (propertyName != null)
            if (GetProperty(propertyName) != null)
                ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);

        switch (propertyName)
        {
            case "Active":
                {
                    if (particlePrefab)
                    {
                        ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();

                        bool enabled = (bool)GetProperty("Active").value;
                        // Run or stop happens only when the root carries a ParticleSystem; without
                        // one nothing is started or stopped.
                        if (system)
                        {
                            // The emission module is a struct whose setters write into the system,
                            // so it never has to be assigned back.
                            var emission = system.emission;
                            emission.enabled = enabled;
                            emissionEnabled = enabled;
                            if (enabled)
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
			
            case "Glow":
            // Shader swaps happen only in play mode; in the editor the Glow value is stored but
            // nothing changes.
            if (Application.isPlaying)
            {
                // True selects the additive particle shader for a glowing look, false the
                // alpha-blended one.
                if ((bool)GetProperty("Glow").value)
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
                    // Renderer.material gives this renderer its own material instance, so the
                    // shader change does not touch other objects sharing the prefab's material.
                    system.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive");
                }
                else
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
                    system.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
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
        // Gives each renderer under the prefab the owner's sorting order plus one, so owner order
        // 2 becomes 3 and the trail draws in front within its sorting layer; with no Renderer on
        // the owner nothing changes.
        Renderer[] renderers = particlePrefab.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in renderers)
            if (gameObject != null)
                if (gameObject.GetComponent<Renderer>() != null)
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
            if (system)
            {
                var emission = system.emission;
                emissionEnabled = emission.enabled;
            }
        }
        PlayParticleSystemRecursivelyOnce();
    }

    public void PlayParticleSystemRecursivelyOnce()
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
        if (!behaviorRunning)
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
    /// Stops all nested systems unless the behavior is running, then restores the emission flag
    /// saved when the object was selected or set by "Active".
    /// </summary>
    public void OnObjectDeselected()
    {
        if (!behaviorRunning)
            StopParticleSystemRecursively();
        if (particlePrefab != null)
        {
            ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
            if (system)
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
            // GetComponentsInChildren includes the prefab's own ParticleSystem along with those
            // nested under it.
            ParticleSystem[] particleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem system in particleSystems)
            {
                system.Play();
            }
        }
    }

    public void SetEffectActive(bool val)
    {
        SetProperty("Active", val);
    }

    /// <summary>
    /// Sets "Color", which this class neither registers nor handles in PropertyUpdated.
    /// </summary>
    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
	
	public void SetOffset(Vector3 _offset)
	{
		SetProperty ("Offset", _offset);
	}

}
