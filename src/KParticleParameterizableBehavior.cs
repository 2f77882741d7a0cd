/*
 * Wraps a particle prefab loaded from Resources as an editable behavior. Setup registers each
 * named property with a matching action, then creates or reuses a child GameObject that holds the
 * ParticleSystem. Property changes arrive through PropertyUpdated, which reads the stored value
 * and writes it into the matching ParticleSystem module, treating most slider values as
 * percentages of fixed maxima. The public Set methods only route values into SetProperty under the
 * same names PropertyUpdated switches on, so those strings must stay in step. Selection records
 * the emission flag and plays a one-second preview; deselection stops the preview unless the
 * behavior is running, then writes the flag back.
 */
using System;
using UnityEngine;

public class KParticleParameterizableBehavior : KParticleBaseBehavior
{
    /// <summary>
    /// Resources path that BehaviorSetup instantiates when no child named after the behavior exists
    /// yet.
    /// </summary>
    public string prefabName = "Particles/Prefabs/Particles_Effect";
    /// <summary>
    /// Emission ceiling for "Number Of Particles": the slider value is divided by 100 and
    /// multiplied by this, so the default 9 gives 0.09 × 300 = 27 particles per second.
    /// </summary>
    int maxParticles = 300;
    /// <summary>
    /// Start lifetime in seconds at slider value 100; the default 59 gives 0.59 × 5 = 2.95 seconds.
    /// </summary>
    float maxParticleLifeTime = 5f;
    /// <summary>
    /// Start speed at slider value 100; the default 33 gives 0.33 × 20 = 6.6.
    /// </summary>
    float maxParticleSpeed = 20f;
    /// <summary>
    /// Default for both color properties and their actions, and the value GetStartingColor returns
    /// when the prefab has no ParticleSystem.
    /// </summary>
    Color defaultColor = Color.blue;
    /// <summary>
    /// Emission state captured on selection, and updated by "Active", so deselection can put it
    /// back after the preview has played.
    /// </summary>
    bool emissionEnabled = false;
    /// <summary>
    /// When true, a "Color" change writes the new color into both gradient keys, so particles keep
    /// one color for their whole life; when false, the gradient's existing end key is kept. Changed
    /// through SetEndingColorSameAsStartingColor.
    /// </summary>
    bool endingColorSameAsStartingColor = true;

    public KParticleParameterizableBehavior() { }

    /// <summary>
    /// Runs the base setup first, then registers properties and actions, then binds particlePrefab.
    /// Each property is paired with an action of the same GUI type and default, and the property
    /// names here are the exact keys that PropertyUpdated and the Set methods use, so renaming one
    /// means renaming it in all three places.
    /// </summary>
    protected override void BehaviorSetup()
    {
        base.BehaviorSetup();

        attributeMask = BehaviorAttribute.Sounds;

        behaviorName = "Particles";
        behaviorClassName = "KParticleParameterizableBehavior";

        version = new int[] { 2, 0, 0 };

        AddCategoryIcon(behaviorName, "Behaviors/b_particles.png");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_active",
                                                true));
        AddAction("SetEffectActive", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_set_active",
                                                true));

        AddProperty("Offset", new KProperty(KProperty.KPropertyGUI.Vector3,
                                                behaviorName,
                                                "lbl_dsp_offset",
                                                new Vector3(0, 0, 0)));
        AddAction("SetOffset", new KProperty(KProperty.KPropertyGUI.Vector3,
                                                behaviorName,
                                                "lbl_dsp_set_offset",
                                                new Vector3(0, 0, 0)));

        AddProperty("Flow Direction", new KProperty(KProperty.KPropertyGUI.Angle,
                                                behaviorName,
                                                "lbl_dsp_flow_dir",
                                                90f));
        AddAction("SetFlowDirection", new KProperty(KProperty.KPropertyGUI.Angle,
                                                behaviorName,
                                                "lbl_dsp_set_flow_dir",
                                                90f));

        AddProperty("Looping", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_looping_part",
                                                true));
        AddAction("SetLooping", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_set_looping_part",
                                                true));

        AddProperty("Affected By Gravity", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_gravity_part",
                                                false));
        AddAction("SetAffectedByGravity", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_set_gravity_part",
                                                false));

        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color,
                                                behaviorName,
                                                "lbl_dsp_starting_color",
                                                defaultColor));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color,
                                                behaviorName,
                                                "lbl_dsp_set_starting_color",
                                                defaultColor));

        AddProperty("Ending Color", new KProperty(KProperty.KPropertyGUI.ToggleParticlesColor,
                                                  behaviorName,
                                                  "lbl_dsp_ending_color_part",
                                                  defaultColor));

        AddAction("SetEndingColor", new KProperty(KProperty.KPropertyGUI.Color,
                                                 behaviorName,
                                                 "lbl_dsp_set_ending_color_part",
                                                 defaultColor));

        AddProperty("Size Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_starting_size_part",
                                                        8f));
        AddAction("SetSizeOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_starting_size_part",
                                                        8f));

        AddProperty("Ending Size Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_ending_size_part",
                                                        15f));

        AddAction("SetEndingSizeOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_ending_size_part",
                                                        15f));

        AddProperty("Lifetime Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_lifetime_part",
                                                        59f));
        AddAction("SetLifetimeOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_lifetime_part",
                                                        59f));


        AddProperty("Number Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_num_part",
                                                        9f));
        AddAction("SetNumberOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_num_part",
                                                        9f));



        AddProperty("Speed Of Particles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_speed_part",
                                                        33f));
        AddAction("SetSpeedOfParticles", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_speed_part",
                                                        33f));

        AddProperty("Emission Arc Size", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_emission_arc_size",
                                                        3f));
        AddAction("SetEmissionArcSize", new KProperty(KProperty.KPropertyGUI.Slider,
                                                        behaviorName,
                                                        "lbl_dsp_set_emission_arc_size",
                                                        3f));

        AddProperty("Glow", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_glow_part",
                                                false));
        AddAction("SetGlow", new KProperty(KProperty.KPropertyGUI.Bool,
                                                behaviorName,
                                                "lbl_dsp_set_glow_part",
                                                false));

        // Depth Index is grouped under "Position" and hidden from the inspector; PropertyUpdated
        // never reads its "unset" text and only reapplies the sort order when this key changes.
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
        // When ThisObject is missing, the spawn position falls back to the origin.
        if (self)
            objectPosition = self.gameObject.transform.position;

        // The child is found by behaviorName, so running setup again on an object that already has
        // one reuses it rather than spawning a second effect.
        if (transform.Find(behaviorName) == null)
        {
            // Spawned at the host's world position and then parented; the Transform.parent setter
            // keeps world position, so the child starts at a zero local position until "Offset"
            // moves it.
            particlePrefab = (GameObject)(Instantiate(Resources.Load(prefabName), objectPosition, Quaternion.identity));
            particlePrefab.transform.parent = gameObject.transform;
            // Puts the effect on its host's layer, so anything that filters by layer treats the
            // two alike.
            particlePrefab.layer = gameObject.layer;
            // The name must equal behaviorName for the Find above to match on later setups.
            particlePrefab.name = behaviorName;
            // UpdateSortOrder dereferences particlePrefab, so it can only run after the assignment
            // above.
            UpdateSortOrder();
        }
        else
        {
            particlePrefab = transform.Find(behaviorName).gameObject;
        }
    }

    /// <summary>
    /// Reads the first key of the color-over-lifetime gradient, which is where the "Color" case
    /// writes the start color. It falls back to defaultColor when the prefab has no ParticleSystem.
    /// particlePrefab must already be bound, because it is dereferenced before any check.
    /// </summary>
    public Color GetStartingColor()
    {
        Color retVal = defaultColor;
        ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
        if (system)
        {
            retVal = system.colorOverLifetime.color.gradient.colorKeys[0].color;
        }

        return retVal;
    }

    /// <summary>
    /// Setting true copies the current start color into "Ending Color" through SetProperty. Setting
    /// false leaves the ending color as it is, and later "Color" changes then keep whatever end key
    /// the gradient holds.
    /// </summary>
    public void SetEndingColorSameAsStartingColor(bool v)
    {
        endingColorSameAsStartingColor = v;
        if (endingColorSameAsStartingColor)
        {
            SetProperty("Ending Color", GetStartingColor());
        }
    }

    /// <summary>
    /// Runs the base handler first, then ApplyPropertyToMembersIfNecessary for any registered name,
    /// then the switch below. A null or unknown name falls through to default and changes nothing
    /// on the particle system.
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
                        ParticleSystem.ColorOverLifetimeModule col = system.colorOverLifetime;
                        Color newStartingColor = (Color)GetProperty("Color").value;
                        // Example: with the flag true and a new red color, the gradient becomes
                        // red→red; with the flag false and a current end key of green, it becomes
                        // red→green. Reading key 1 needs a gradient with at least two keys, and
                        // every gradient built in this method has exactly two.
                        Color newEndingColor = endingColorSameAsStartingColor ? newStartingColor : col.color.gradient.colorKeys[1].color;

                        // Key 0 at time 0 and key 1 at time 1 make a two-point fade across each
                        // particle's lifetime. Unity module structs such as col write straight
                        // through to the system, so assigning col.color is enough.
                        Gradient gradient = new Gradient();
                        GradientColorKey[] colorKey = new GradientColorKey[2];
                        colorKey[0].color = newStartingColor;
                        colorKey[0].time = 0f;
                        colorKey[1].color = newEndingColor;
                        colorKey[1].time = 1f;
                        gradient.colorKeys = colorKey;
                        ParticleSystem.MinMaxGradient pcol = new ParticleSystem.MinMaxGradient(gradient);
                        col.color = pcol;
                    }
                }
                
                break;
            case "Ending Color":

                if (particlePrefab)
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();

                    if (system)
                    {
                        ParticleSystem.ColorOverLifetimeModule col = system.colorOverLifetime;
                        // Mirrors the "Color" case: key 0 keeps the current start color and only
                        // key 1 takes the new ending color.
                        Color oldStartingColor = col.color.gradient.colorKeys[0].color;
                        Color newEndingColor = (Color)GetProperty("Ending Color").value;

                        Gradient gradient = new Gradient();
                        GradientColorKey[] colorKey = new GradientColorKey[2];
                        colorKey[0].color = oldStartingColor;
                        colorKey[0].time = 0f;
                        colorKey[1].color = newEndingColor;
                        colorKey[1].time = 1f;
                        gradient.colorKeys = colorKey;
                        ParticleSystem.MinMaxGradient pcol = new ParticleSystem.MinMaxGradient(gradient);
                        col.color = pcol;
                    }
                }

                break;
            case "Active"://whether particles should emit or not
                if (particlePrefab)
                {
                    ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();

                    // The stored value must be a bool, as registered in setup, or this cast
                    // throws.
                    bool isOn = (bool)GetProperty("Active").value;
                    if (system)
                    {
                        ParticleSystem.EmissionModule emissionMod = system.emission;
                        emissionMod.enabled = isOn;
                        // Recording the choice here means deselection restores the user's latest
                        // "Active" value rather than the flag captured at selection.
                        emissionEnabled = isOn;
                        if (isOn)
                        {
                            // Play and Stop are applied to every ParticleSystem under the child,
                            // including nested ones, so compound effects switch on and off
                            // together.
                            RunParticleSystemRecursively();
                        }
                        else
                        {
                            StopParticleSystemRecursively();
                        }
                    }
                }
                break;
            case "Looping":
                if (particlePrefab)
                {

                    // main.loop decides whether the system repeats its duration or plays it only
                    // once.
                    bool isOn = (bool)GetProperty("Looping").value;
                    if (particlePrefab != null)
                    {
                        ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.MainModule main = system.main;
                        main.loop = isOn;
                    }
                }
                break;
            case "Affected By Gravity":
                if (particlePrefab)
                {

                    bool isOn = (bool)GetProperty("Affected By Gravity").value;
                    if (particlePrefab != null)
                    {
                        ParticleSystem system = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.ForceOverLifetimeModule force = system.forceOverLifetime;
                        // Gravity is modelled as a constant −9.81 on the force-over-lifetime Y
                        // axis, or 0 when off. The module's enabled flag is not touched here, so
                        // the force only acts if the prefab has that module enabled.
                        force.y = isOn ? new ParticleSystem.MinMaxCurve(-9.81f) : new ParticleSystem.MinMaxCurve(0f);
                    }
                }
                break;
            case "Number Of Particles":
                if (particlePrefab)
                {
                    // Example: a value of 50 gives 0.5 × 300 = 150 particles per second, and 0
                    // gives a rate of zero while emission stays enabled.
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
            case "Size Of Particles":
                if (particlePrefab)
                {
                    // Example: the default 8 becomes 0.08 at curve time 0, and the current end key
                    // (0.15 when "Ending Size Of Particles" is 15) is kept at time 1.
                    float sizeToUse = (float)GetProperty("Size Of Particles").value / 100;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystemRenderer particleSystemRender = particlePrefab.GetComponent<ParticleSystemRenderer>();

                        // The renderer's maxParticleSize becomes the curve multiplier, so every
                        // curve value is scaled by it; with a max of 0.5, a 0.08→0.15 curve gives
                        // sizes 0.04→0.075.
                        float oldMaxSize = particleSystemRender.maxParticleSize;
                        ParticleSystem.SizeOverLifetimeModule sizeOfLife = particleSystem.sizeOverLifetime;
                        // Reads the second key of the existing size curve, so that curve must hold
                        // at least two keys; each curve built here has exactly two.
                        float endSizeToUse = sizeOfLife.size.curve.keys[1].value;
                        AnimationCurve curve = AnimationCurve.Linear(0f, sizeToUse, 1f, endSizeToUse);
                        sizeOfLife.size = new ParticleSystem.MinMaxCurve(oldMaxSize, curve);
                    }
                }
                break;
            case "Ending Size Of Particles":
                if (particlePrefab)
                {
                    // Same scaling as the start size: 15 becomes 0.15, placed at curve time 1.
                    float endSizeToUse = (float)GetProperty("Ending Size Of Particles").value / 100;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystemRenderer particleSystemRender = particlePrefab.GetComponent<ParticleSystemRenderer>();

                        float oldMaxSize = particleSystemRender.maxParticleSize;
                        ParticleSystem.SizeOverLifetimeModule sizeOfLife = particleSystem.sizeOverLifetime;
                        // Keeps the current start key and rebuilds the linear curve, so setting
                        // either end never resets the other.
                        float sizeToUse = sizeOfLife.size.curve.keys[0].value;
                        AnimationCurve curve = AnimationCurve.Linear(0f, sizeToUse, 1f, endSizeToUse);
                        sizeOfLife.size = new ParticleSystem.MinMaxCurve(oldMaxSize, curve);
                    }
                }
                break;
            case "Lifetime Of Particles":
                if (particlePrefab)
                {
                    // Example: 100 gives the full 5 seconds, and 20 gives 0.2 × 5 = 1 second.
                    float time = (float)GetProperty("Lifetime Of Particles").value / 100;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.MainModule main = particleSystem.main;
                        main.startLifetime = maxParticleLifeTime * time;
                    }
                }
                break;
            case "Speed Of Particles":
                if (particlePrefab)
                {
                    // Example: 50 gives 0.5 × 20 = 10 units of start speed.
                    float speed = (float)GetProperty("Speed Of Particles").value / 100;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.MainModule main = particleSystem.main;
                        main.startSpeed = maxParticleSpeed * speed;
                    }
                }
                break;
            case "Emission Arc Size":
                if (particlePrefab)
                {
                    // Example: the default 3 gives an arc of 0.03 × 360 = 10.8 degrees, and 100
                    // gives a full circle.
                    float emitArcSize = (float)GetProperty("Emission Arc Size").value / 100;
                    if (particlePrefab != null)
                    {
                        ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                        ParticleSystem.ShapeModule partShape = particleSystem.shape;

                        partShape.arc = 360 * emitArcSize;
                    }
                }
                break;
            case "Offset":
                if (particlePrefab)
                {
                    var tempOffset = (Vector3)GetProperty("Offset").value;
                    if (particlePrefab != null)
                    {
                        // Uses local position, so the offset is measured from the host object the
                        // child is parented to.
                        particlePrefab.transform.localPosition = tempOffset;
                    }
                }
                break;
            case "Flow Direction":
                // The angle is read and applied in ResetFlowDirection.
                ResetFlowDirection();
                break;
            case "Glow":
                // The shader swap between additive (glow) and alpha-blended runs only in play
                // mode; in the editor the prefab's material keeps its shader.
                if (Application.isPlaying)
                {
                    ParticleSystem particleSystem = particlePrefab.GetComponent<ParticleSystem>();
                    bool isOn = (bool)GetProperty("Glow").value;
                    if (isOn)
                    {
                        particleSystem.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Additive");
                    }
                    else
                    {
                        particleSystem.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
                    }
                }
                
                break;
            case "Depth Index":
                // The stored depth text is not read; the sort order is recomputed from the host
                // renderer's current value.
                UpdateSortOrder();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rotates the child about its local Z axis by the stored angle in degrees; the default 90
    /// turns the child's local +X onto +Y.
    /// </summary>
    private void ResetFlowDirection()
    {
        float angle = (float)GetProperty("Flow Direction").value;
        particlePrefab.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    /// <summary>
    /// Sets every renderer under the child to one above the host renderer's sortingOrder, so a host
    /// at 4 puts the particles at 5 and they draw in front of it. If the host has no Renderer, no
    /// order changes.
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
    /// Captures the current emission flag before the preview plays, so OnObjectDeselected can write
    /// it back afterwards.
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
    /// Plays the effect, then schedules InterimStop after one second. Invoke finds the method by
    /// its name string, so renaming InterimStop stops the call from reaching it without any compile
    /// error. Each call schedules another stop.
    /// </summary>
    public void PlayParticleSystemRecursivelyOnce()
    {
        RunParticleSystemRecursively();

        Invoke("InterimStop", 1f); // make sure it has briefly played in its current state before stopping
    }

    /// <summary>
    /// Stops the preview only if the behavior has not started running during that second, so a live
    /// effect keeps playing.
    /// </summary>
    void InterimStop()
    {
        if (!behaviorRunning)//make sure we havent started running since
        {
            StopParticleSystemRecursively();
        }
    }

    /// <summary>
    /// GetComponentsInChildren includes the child itself, so the root system and any nested ones
    /// are all stopped.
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
    /// Stops the preview unless the behavior is running, then restores the emission flag that was
    /// captured at selection or last set by "Active".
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
    /// Plays the root system and each nested one; nothing happens if setup has not yet bound
    /// particlePrefab.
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
    /// Each public setter matches an action registered in setup and passes its argument to
    /// SetProperty under the key PropertyUpdated switches on. The argument type has to match the
    /// cast there: float for sliders, bool for toggles, Color and Vector3.
    /// </summary>
    public void SetNumberOfParticles(float f)
    {
        SetProperty("Number Of Particles", f);
    }

    public void SetEffectActive(bool val)
    {
        SetProperty("Active", val);
    }

    public void SetLooping(bool val)
    {
        SetProperty("Looping", val);
    }

    public void SetAffectedByGravity(bool val)
    {
        SetProperty("Affected By Gravity", val);
    }

    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }

    public void SetEndingColor(Color c)
    {
        SetProperty("Ending Color", c);
    }

    /// <summary>
    /// The direction is in degrees, because ResetFlowDirection passes it straight to
    /// Quaternion.AngleAxis.
    /// </summary>
    public void SetFlowDirection(float dir)
    {
        SetProperty("Flow Direction", dir);
    }

    /// <summary>
    /// The offset is applied as a local position relative to the host.
    /// </summary>
    public void SetOffset(Vector3 _offset)
    {
        SetProperty("Offset", _offset);
    }

    public void SetSizeOfParticles(float f)
    {
        SetProperty("Size Of Particles", f);
    }

    public void SetEndingSizeOfParticles(float f)
    {
        SetProperty("Ending Size Of Particles", f);
    }

    public void SetLifetimeOfParticles(float f)
    {
        SetProperty("Lifetime Of Particles", f);
    }

    public void SetSpeedOfParticles(float f)
    {
        SetProperty("Speed Of Particles", f);
    }

    public void SetEmissionArcSize(float f)
    {
        SetProperty("Emission Arc Size", f);
    }

    public void SetGlow(bool val)
    {
        SetProperty("Glow", val);
    }

    
}
