/*
 * Drives a rain-drop particle prefab as an editable behavior with a smaller set of properties:
 * active state, color, particle count and depth index. Setup registers each property with a
 * matching action, then creates or reuses a child named after the behavior. PropertyUpdated maps
 * each stored value onto the ParticleSystem, and the public Set methods feed values back in
 * through SetProperty under the same keys. Selection records the emission flag and plays a
 * one-second preview; deselection stops the preview unless the behavior is running, then restores
 * that flag.
 */
using System;
using UnityEngine;

public class KParticleRainBehavior : KParticleBaseBehavior
{
    /// <summary>
    /// Resources path instantiated by BehaviorSetup when no child named "Rain Drops Effect" exists.
    /// </summary>
    public string prefabName = "Particles/Prefabs/Rain_Drops_Effect_1";
    /// <summary>
    /// Emission ceiling: "Number Of Particles" is read as a percentage of this, so the default 50
    /// gives 150 particles per second.
    /// </summary>
    int maxParticles = 300;

    /// <summary>
    /// Emission state captured on selection, and updated by "Active", and restored on deselection.
    /// </summary>
    bool emissionEnabled = false;

    public KParticleRainBehavior() { }

    /// <summary>
    /// Runs the base setup, registers each property together with its action of the same type and
    /// default, then binds particlePrefab. The property names here must match the switch cases in
    /// PropertyUpdated and the strings used by the Set methods.
    /// </summary>
    protected override void BehaviorSetup()
    {
        base.BehaviorSetup();

        attributeMask = BehaviorAttribute.Sounds;

        behaviorName = "Rain Drops Effect";
        behaviorClassName = "KParticleRainBehavior";

        version = new int[] { 2, 0, 0 };

        AddCategoryIcon(behaviorName, "Behaviors/b_rain.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_active",
                                                true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_set_active",
                                                true));

        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color,
                                                behaviorName,
                                                "lbl_dsp_color",
                                                Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color,
                                                behaviorName,
                                                "lbl_dsp_set_color",
                                                Color.white));

        AddProperty("Number Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                behaviorName,
                                                "lbl_dsp_num_part",
                                                50f));
        AddAction("SetNumberOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                behaviorName,
                                                "lbl_dsp_set_num_part",
                                                50f));

        // Hidden from the inspector and grouped under "Position"; only a change to this key
        // matters, because PropertyUpdated recomputes the sort order without reading the text.
        KProperty prop = new KProperty(KProperty.KPropertyGUI.Text,
                                                    "Position",
                                                    "lbl_dsp_depth",
                                                    "unset");
        prop.showInInspector = false;
        AddProperty("Depth Index", prop);

        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text,
                                                    "Position",
                                                    "lbl_dsp_set_depth",
                                                    "unset"));



        KObject self = ThisObject;

        Vector3 objectPosition = Vector3.zero;
        if (self)
            objectPosition = self.gameObject.transform.position;

        // Reuse is looked up under this transform, so the new instance is parented to it.
        if (transform.Find(behaviorName) == null)
        {
            // Spawned at the host's position; after parenting, the world position is kept, so the
            // child sits on the host. Unlike the general particle behavior, the child's layer is
            // not copied here.
            particlePrefab = (GameObject)(Instantiate(Resources.Load(prefabName), objectPosition, Quaternion.identity));
            particlePrefab.transform.parent = gameObject.transform;
            // Naming the child after the behavior is what lets the Find above reuse it on a later
            // setup.
            particlePrefab.name = behaviorName;
            UpdateSortOrder();
        }
        else
        {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }
    }

    /// <summary>
    /// Base handler first, then ApplyPropertyToMembersIfNecessary for registered names, then the
    /// switch; unknown or null names change nothing here.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        base.PropertyUpdated(propertyName);

        if (propertyName != null && GetProperty(propertyName) != null)
            ApplyPropertyToMembersIfNecessary(propertyName, GetProperty(propertyName).value);


        switch (propertyName)
        {
            case "Color":
                if (particlePrefab)
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
                    if (system)
                    {
                        ParticleSystem.MainModule main = system.main;
                        // Sets the main module's start color, which only new particles take; drops
                        // already in flight keep their color.
                        main.startColor = (Color)GetProperty("Color").value;
                    }
                }
                break;
            case "Active"://whether particles should emit or not
                if (particlePrefab)
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();

                    bool isOn = (bool)GetProperty("Active").value;
                    if (system)
                    {
                        // Turns emission on or off, remembers the choice for deselection to
                        // restore, and plays or stops every system under the child to match.
                        ParticleSystem.EmissionModule emissionMod = system.emission;
                        emissionMod.enabled = isOn;
                        emissionEnabled = isOn;
                        if (isOn)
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
            case "Number Of Particles":
                if (particlePrefab)
                {
                    // Example: 50 gives 0.5 × 300 = 150 per second, and 100 gives the full 300.
                    float rate = (float)GetProperty("Number Of Particles").value / 100;
                    rate *= maxParticles;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.EmissionModule partEmission = particleSystem.emission;
                        partEmission.rateOverTime = rate;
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
    /// Puts every renderer under the child one sorting step above the host renderer, so a host at 2
    /// gives rain at 3; with no host Renderer, nothing changes.
    /// </summary>
    private void UpdateSortOrder()
    {
        Renderer[] allRenderers = particlePrefab.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in allRenderers)
        {
            if (gameObject != null && gameObject.GetComponent<Renderer>() != null)
                r.sortingOrder = gameObject.GetComponent<Renderer>().sortingOrder + 1;
        }
    }

    /// <summary>
    /// Stores the emission flag before the preview so deselection can put it back.
    /// </summary>
    public void OnObjectSelected()
    {
        //remember the emission setting so that we can restore if type was changed
        if (particlePrefab != null)
        {
            ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
            if (system)
            {
                ParticleSystem.EmissionModule emissionMod = system.emission;
                emissionEnabled = emissionMod.enabled;
            }
        }

        PlayParticleSystemRecursivelyOnce();
    }

    /// <summary>
    /// Plays for one second and then calls InterimStop through Invoke, which finds the method by
    /// its name string, so the method name must not change.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce()
    {
        RunParticleSystemRecursively();

        Invoke("InterimStop", 1f); // make sure it has briefly played in its current state before stopping
    }

    /// <summary>
    /// Leaves the effect playing if the behavior started running during the preview.
    /// </summary>
    void InterimStop()
    {
        if (!behaviorRunning)//make sure we havent started running since
        {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// Stops the root system and each nested one found under the child.
    /// </summary>
    public void StopParticleSystemRecursively()
    {
        if (particlePrefab != null)
        {
            ParticleSystem[] particleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particleSystems)
            {
                p.Stop();
            }
        }
    }

    /// <summary>
    /// Stops playback unless the behavior is running, and then reapplies the emission flag stored
    /// at selection or by "Active".
    /// </summary>
    public void OnObjectDeselected()
    {
        if (!behaviorRunning)
            StopParticleSystemRecursively();

        //restore emission setting
        if (particlePrefab != null)
        {
            ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
            if (system)
            {
                ParticleSystem.EmissionModule emissionMod = system.emission;
                emissionMod.enabled = emissionEnabled;
            }
        }
    }

    /// <summary>
    /// Plays the root system and each nested one; does nothing before particlePrefab is bound.
    /// </summary>
    public void RunParticleSystemRecursively()
    {
        if (particlePrefab != null)
        {
            ParticleSystem[] particleSystems = particlePrefab.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in particleSystems)
            {
                p.Play();
            }
        }
    }

    /// <summary>
    /// Public setters matching the registered actions; each stores its value under the key
    /// PropertyUpdated reacts to, with float, bool or Color matching the casts there.
    /// </summary>
    public void SetNumberOfParticles(float f)
    {
        SetProperty("Number Of Particles", f);
    }

    public void SetEffectActive(bool val)
    {
        SetProperty("Active", val);
    }
    
    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
}
