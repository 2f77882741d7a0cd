/*
 * Attaches a steam particle effect to a scene object and keeps it in step with the behavior's
 * editable properties. BehaviorSetup registers the properties and their matching actions, then
 * either creates the particle child or reuses an existing one. Later property edits arrive through
 * PropertyUpdated, which maps each property onto the child's colour, emission, position, rotation,
 * scale or sort order. The action methods only call SetProperty, so every runtime change takes
 * that same path. Selecting the object plays a one-second preview, and deselecting it restores the
 * emission flag saved on selection.
 */
using UnityEngine;
using System.Collections.Generic;

public class KParticleSteamBehavior : KParticleBaseBehavior
{
    /// <summary>
    /// Last known emission state. It is written when Active changes or the object is selected, and
    /// read back on deselection to undo the preview.
    /// </summary>
    bool emissionEnabled = false;

    public string prefabName = "Particles/Prefabs/Steam_1";
    public KDirection flowDirection = KDirection.Left;

    /// <summary>
    /// Scales the Width slider into local X scale. The slider value is divided by 1000 and then
    /// multiplied by this factor.
    /// </summary>
    float sliderMultiplier = 6;


    protected override void BehaviorSetup()
    {
        base.BehaviorSetup();

        attributeMask = BehaviorAttribute.Sounds;

        behaviorName = "Steam Particle Effect";
        behaviorClassName = "KParticleSteamBehavior";
        version = new int[]{ 2,0,0};

        AddCategoryIcon(behaviorName, "Behaviors/b_steam.png");
        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

        Dictionary<string, object> optionalParamsOffset = new Dictionary<string, object>();
        optionalParamsOffset.Add("display", "Position");
        optionalParamsOffset.Add("update_rate_x", 0.01f);
        optionalParamsOffset.Add("update_rate_y", 0.01f);
        AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_offset", new Vector3(0,0,0),optionalParamsOffset));

        AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_set_offset", new Vector3(0,0,0),optionalParamsOffset));

        AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_flow_dir", 90f));
        AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_set_flow_dir", 90f));

        AddProperty("Width", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_width", 8f));
        AddAction("SetWidth", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_width", 8f));

        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_set_color", Color.white));

        // Stored under the "Position" group and hidden from the inspector. A change to it only
        // triggers UpdateSortOrder, which never reads this text value.
        KProperty _depthIndex = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        _depthIndex.showInInspector = false;
        AddProperty("Depth Index", _depthIndex);

        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

        KObject kObject = ThisObject;

        // Spawns at the owning object's world position, or at the origin when there is no
        // ThisObject.
        Vector3 pos = Vector3.zero;
        if (kObject)
        {
            pos = kObject.gameObject.transform.position; 
        }


        // Reuses a child already named behaviorName, so running setup again does not stack a
        // second steam effect under the same object.
        if (transform.Find(behaviorName) == null){

            particlePrefab = (GameObject)Instantiate(Resources.Load(prefabName), pos, Quaternion.identity);
            // Setting the parent keeps the world position taken from pos. The local position is
            // then relative to the owner until an Offset update overwrites it.
            particlePrefab.transform.parent = gameObject.transform ;
            // Copies the owner's layer so that layer-based camera culling treats the effect the
            // same way as the object.
            particlePrefab.layer = gameObject.layer;
            particlePrefab.name = behaviorName;
            // Only valid here because "Flow Direction" was added a few lines above.
            // ResetFlowDirection reads that property with no null check.
            ResetFlowDirection();

            UpdateSortOrder();
        }
        else
        {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }
    }

    /// <summary>
    /// The base handler and the member propagation run first for any named property that exists.
    /// The switch then applies the value to the particle child. An unknown or null name falls
    /// through to default.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {

        base.PropertyUpdated(propertyName);

        if (propertyName!= null && GetProperty(propertyName)!=null)
        {
            ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);
        }

        switch (propertyName)
        {
            case "Color":
                if (particlePrefab)
                {
                    ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                    if (particleSystem)
                    {                        
                        // Only the root ParticleSystem gets the colour; child systems keep their
                        // own. The value is a start colour, so it applies to particles emitted
                        // from now on.
                        var main = particleSystem.main;
                        main.startColor = (Color)GetProperty("Color").value;
                    }
                    else
                    {
                    }
                }
                else
                {
                }
                break;
            case "Active":
                if (particlePrefab)
                {
                    ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                    // Sets the emission flag and the cached copy together, then plays or stops
                    // every ParticleSystem under the child, including nested ones.
                    bool _active = (bool)GetProperty("Active").value;
                    if (particleSystem)
                    {
                        var emission = particleSystem.emission;
                        emission.enabled = _active;
                        emissionEnabled = _active;

                        if (_active)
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
                if (particlePrefab)
                {
                    Vector3 pos = (Vector3)GetProperty("Offset").value;

                    if(particlePrefab !=null){
                        // Local position, so an offset of (0,0,0) puts the effect exactly on the
                        // owner's origin.
                        particlePrefab.transform.localPosition = pos;
                    }

                }
                break;

            case "Flow Direction":
                ResetFlowDirection();
                break;

            case "Width":
                if (particlePrefab)
                {
                    // With the default Width of 8, w = 8 / 1000 * 6 = 0.048. Only the X scale
                    // changes, so the effect gets wider without getting taller.
                    float w = (float)GetProperty("Width").value / 1000.0f;
                    w *= sliderMultiplier;
                    if (particlePrefab != null)
                    {
                        Vector3 scale = particlePrefab.transform.localScale;
                        scale.x = w;
                        particlePrefab.transform.localScale = scale;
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

    /// <summary>
    /// Gives every renderer under the effect a sorting order one higher than the owner's own
    /// Renderer, so it draws in front of the owner. If the owner has no Renderer, the orders are
    /// left unchanged.
    /// </summary>
    void UpdateSortOrder()
    {
        Renderer[] allRenderers = particlePrefab.GetComponentsInChildren<Renderer>();
        foreach(Renderer r in allRenderers)
        {
            if (gameObject != null && gameObject.GetComponent<Renderer>() != null) {
                r.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
            }
            
        }
    }

    void ResetFlowDirection()
    {
        float val = (float)GetProperty("Flow Direction").value;
        // The effect is first tipped 90 degrees about X, then spun about Z by the angle plus 90.
        // The default 90 gives a 180-degree spin.
        particlePrefab.transform.localRotation = Quaternion.AngleAxis(val+90, Vector3.forward) * Quaternion.Euler(90, 0, 0);
    }

    /// <summary>
    /// Saves the current emission flag before the preview plays, so OnObjectDeselected can restore
    /// it.
    /// </summary>
    public void OnObjectSelected()
    {
        if (particlePrefab != null)
        {

            ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
            if (particleSystem)
            {
                var emission = particleSystem.emission;
                emissionEnabled = emission.enabled;

            }
        }

        PlayParticleSystemRecursivelyOnce();
    }

    public void PlayParticleSystemRecursivelyOnce()
    {
        RunParticleSystemRecursively();
        // The method is found by name string, so renaming InterimStop would silently stop the
        // preview from ending.
        Invoke("InterimStop", 1);
    }

    void InterimStop()
    {
        // Leaves the effect playing when the behavior is running, because the preview must not
        // stop a live effect.
        if (!behaviorRunning)
        {
            StopParticleSystemRecursively();
        }
    }

    public void StopParticleSystemRecursively()
    {
        if (particlePrefab != null)
        {
            var systems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (var system in systems)
            {
                system.Stop();
            }
        }
    }

    public void OnObjectDeselected()
    {
        if (!behaviorRunning)
            StopParticleSystemRecursively();
        if (particlePrefab != null)
        {

            ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
            if (particleSystem)
            {
                var emission = particleSystem.emission;
                // Puts back the emission flag saved on selection.
                emission.enabled = emissionEnabled;
            }
        }
    }

    public void RunParticleSystemRecursively()
    {
        if (particlePrefab != null)
        {
            var systems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (var system in systems)
            {
                system.Play();
            }
        }
    }

    #region ACTIONS

    /// <summary>
    /// Each action routes through SetProperty, so the change reaches PropertyUpdated just as an
    /// inspector edit would.
    /// </summary>
    public void SetEffectActive(bool val)
    {
        SetProperty("Active",val);
    }

    public void SetFlowDirection(float dir)
    {
        SetProperty("Flow Direction", dir);
    }

    public void SetWidth(float f)
    {
        SetProperty("Width", f);
    }

    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }

    public void SetOffset(Vector3 _offset)
    {
        SetProperty("Offset", _offset);
    }

    #endregion


}
