/*
 * Gives every scene object its basic editable state and the vocabulary of actions and conditions
 * that event logic can call on it. BehaviorSetup registers KProperty descriptors for properties,
 * actions and conditions, grouped under category icons. PropertyUpdated pushes a changed property
 * onto the transform, collider material, rendering layer and camera, renderers or group
 * membership, while LateUpdate and SetBasePropertiesToCurrentState write the transform back into
 * Position, Scale and Rotation every frame. Pointer and 2D physics callbacks record presses and
 * contacts into private fields. EventManagerTick and EventManagerLateTick latch or clear those
 * fields once per event tick, and the condition methods read them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer and drag interfaces come from Unity's EventSystems, which calls these handlers on
/// the object; as interface members they have to stay public.
/// </summary>
public class KBaseBehavior : KBehavior, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Raw press flag set by OnPointerDown only while the behavior runs; EventManagerTick copies it
    /// into updateClicked and clears it.
    /// </summary>
    private bool clicked = false;
    /// <summary>
    /// True from a running press until any pointer up; TouchHeld reads it directly, with no
    /// latching per tick.
    /// </summary>
    private bool pressed = false;
    /// <summary>
    /// Raw release flag set by every OnPointerUp; EventManagerTick copies it into
    /// updateClickRelease and clears it.
    /// </summary>
    private bool clickReleased = false;
    /// <summary>
    /// Objects whose contact began since the last EventManagerLateTick, which replaces the list;
    /// AddToCollisions keeps each entry unique.
    /// </summary>
    private List<KObject> collidedWithObject = new List<KObject>();
    /// <summary>
    /// Objects in contact right now: added on enter and stay, removed on exit, and kept across
    /// ticks until exit, OnDisable or runtime stop.
    /// </summary>
    private List<KObject> touchingObject = new List<KObject>();
    /// <summary>
    /// Set by Unity's visibility callbacks below and overwritten by IsSeen each time that condition
    /// is evaluated.
    /// </summary>
    private bool inCameraView = false;
    /// <summary>
    /// Camera that draws the User Interface layer, found in BehaviorSetup; used to convert
    /// positions between that layer and the main camera.
    /// </summary>
    private Camera sceneUICamera = null;
    /// <summary>
    /// Group value seen at the previous "Group" update, so a change can take the object out of the
    /// class it was in before.
    /// </summary>
    string oldGroup = null;
    /// <summary>
    /// Seconds since runtime was last toggled, grown by EventManagerTick and reset in
    /// RuntimeToggledLogic; read by the ExistedLongerThan and ExistedShorterThan conditions.
    /// </summary>
    float objectLifetime = 0.0f;
    /// <summary>
    /// Renderer cache filled on the first IsSeen call and never rebuilt, so renderers added later
    /// are not counted.
    /// </summary>
    Renderer[] rends = null;
    /// <summary>
    /// One-tick copies of clicked and clickReleased that TouchDown and TouchUp read;
    /// EventManagerTick resets them at the start of each tick.
    /// </summary>
    private bool updateClicked = false;
    private bool updateClickRelease = false;

    //Delegates
    public delegate bool CameraViewDelegate();
    /// <summary>
    /// Callback type for listeners that must react after the Scale property has been applied to the
    /// transform.
    /// </summary>
    public delegate void OnRescale();
    public CameraViewDelegate cameraViewDelegate = null;
    /// <summary>
    /// Invoked from the "Scale" case of PropertyUpdated after localScale changes; left null, no one
    /// is notified.
    /// </summary>
    public OnRescale onRescale = null;

    public KBaseBehavior() : base()
    {
    }

    /// <summary>
    /// Builds the behavior's descriptor tables: AddProperty entries hold state, and AddAction or
    /// AddCondition entries describe calls whose key strings match the public method names further
    /// down, such as "MoveUp" and MoveUp. Several spec dictionaries are shared between a property
    /// and its action, so they must not be changed per entry. The method ends by setting the
    /// behavior identity and resolving the UI camera.
    /// </summary>
    protected override void BehaviorSetup()
    {
        // Maps each category string used below to its icon path; the category strings of the
        // KProperty entries have to match these keys to get an icon.
        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");
        AddCategoryIcon("Angle", "Behaviors/Angle.png");
        AddCategoryIcon("Size", "Behaviors/Size.png");
        AddCategoryIcon("Physical", "Behaviors/Physical.png");
        AddCategoryIcon("Scene", "Behaviors/Scene.png");
        AddCategoryIcon("Camera", "Behaviors/Camera.png");
        AddCategoryIcon("Sound", "Behaviors/Sound.png");
        AddCategoryIcon("Translate and Rotation", "Behaviors/Translate and Rotation.png");
        AddCategoryIcon("Clone", "Behaviors/Clone.png");
        AddCategoryIcon("Sensing", "Behaviors/Sensing.png");
        AddCategoryIcon("Runtime", "Behaviors/Runtime.png");
        AddCategoryIcon("Movement", "Behaviors/Movement.png");

        // Hidden Flags--------------------------------------------------------
        KProperty showInInspector = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "ShowInInspector", true);
        showInInspector.showInInspector = false; //necessary because KObject.PopulateInspector assumes base behaviors to be at top of behaviors list, and therefore excludes from inspector
        AddProperty("ShowInInspector", showInInspector);

        KProperty allowNewBehaviors = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewBehaviors", true);
        allowNewBehaviors.showInInspector = false; //Necessary
        AddProperty("AllowNewBehaviors", allowNewBehaviors);

        KProperty allowNewEvents = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewEvents", true);
        allowNewEvents.showInInspector = false;
        AddProperty("AllowNewEvents", allowNewEvents);

        KProperty allowNewDuplication = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowNewDuplication", true);
        allowNewDuplication.showInInspector = false;
        AddProperty("AllowNewDuplication", allowNewDuplication);

        KProperty allowRemoval = new KProperty(KProperty.KPropertyGUI.Bool, "Hidden Flags", "AllowRemoval", true);
        allowRemoval.showInInspector = false;
        AddProperty("AllowRemoval", allowRemoval);

        // Common--------------------------------------------------------------

        Dictionary<string, object> textInputSpecs = new Dictionary<string, object>();
        textInputSpecs.Add("hideInput", true);

        // The name starts as the transform's name at setup time; later edits go back to the
        // transform through the "Name" case of PropertyUpdated.
        KProperty name = new KProperty(KProperty.KPropertyGUI.Text, "Common", "Name", transform.name, textInputSpecs);
        AddProperty("Name", name);

        // Defaults to null; IsGroupOwner reports ownership only when this value is non-null.
        KProperty groupOwnerID = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "GroupOwnerID", null);
        groupOwnerID.showInInspector = false;
        AddProperty("GroupOwnerID", groupOwnerID);

        // Appearance----------------------------------------------------------

        Dictionary<string, object> position = new Dictionary<string, object>();
        // The getter/setter entries name the PositionX, PositionY and PositionZ accessors below,
        // and the update rates set a 0.01 step per axis.
        position.Add("display", "Position");
        position.Add("property_getter_setter_x", "PositionX");
        position.Add("property_getter_setter_y", "PositionY");
        position.Add("property_getter_setter_z", "PositionZ");
        position.Add("update_rate_x", 0.01f);
        position.Add("update_rate_y", 0.01f);
        position.Add("update_rate_z", 0.01f);

        // Property and action share one spec dictionary, so the SetPosition action is edited the
        // same way as the stored Position.
        AddProperty("Position", new KProperty(KProperty.KPropertyGUI.Vector3, "Position", "lbl_dsp_pos", null, position));
        AddAction("SetPosition", new KProperty(KProperty.KPropertyGUI.Vector3, "Position", "lbl_dsp_set_pos", null, position));

        Dictionary<string, object> rotation = new Dictionary<string, object>();
        // Single-number rotation about the z axis, stepped by 0.5.
        rotation.Add("display", "z_axis_rot");
        rotation.Add("update_rate", 0.5f);

        // Default 0.0f; PropertyUpdated parses this through ToString, so a float or a numeric
        // string both work.
        AddProperty("Rotation", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot", 0.0f, rotation));
        AddAction("SetRotation", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_set_rot", 0.0f, rotation));

        Dictionary<string, object> scale = new Dictionary<string, object>();
        // Only X and Y accessors are listed because PropertyUpdated forces z to 1 whenever Scale
        // is applied.
        scale.Add("display", "Scale");
        scale.Add("property_getter_setter_x", "ScaleX");
        scale.Add("property_getter_setter_y", "ScaleY");
        scale.Add("update_rate_x", 0.01f);
        scale.Add("update_rate_y", 0.01f);

        // Default Vector3.one, meaning an unscaled object.
        AddProperty("Scale", new KProperty(KProperty.KPropertyGUI.Vector3, "Size", "lbl_dsp_scale", Vector3.one, scale));
        AddAction("SetScale", new KProperty(KProperty.KPropertyGUI.Vector3, "Size", "lbl_dsp_set_scale", Vector3.one, scale));

        // Defaults to solid, but colliders only follow this value once runtime starts in
        // RuntimeToggledLogic; while stopped they are triggers.
        AddProperty("Solid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_solid", true));
        AddAction("SetSolid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_set_solid", true));

        Dictionary<string, object> materialList = new Dictionary<string, object>();
        // The material name list is read from MaterialManager once, at setup; "None" is the
        // default and clears the collider material.
        materialList.Add("listMembers", GalnoVo.MaterialManager.I.MaterialNames);
        AddProperty("Material", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_mat", "None", materialList));
        AddAction("SetMaterial", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_set_mat", "None", materialList));
        AddCondition("IsMaterial", new KProperty(KProperty.KPropertyGUI.List, "Physical", "lbl_dsp_mat", "None", materialList));

        // Defaults to visible; changing it affects rendering only while the behavior runs.
        AddProperty("Hidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_hidden", false));
        AddAction("SetHidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_hidden", false));

        Dictionary<string, object> layerList = new Dictionary<string, object>();
        // These exact strings are compared in the "Layer" case of PropertyUpdated; any other value
        // leaves the object where it is.
        layerList.Add("listMembers", new string[] { "User Interface", "Scene", "Background" });

        // The category here is behaviorName as it stands at this point in setup, not a fixed
        // string like the other entries.
        KProperty layer = new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_layer", "Scene", layerList);
        AddProperty("Layer", layer);

        // Defaults to true and is only stored here; nothing in this class reads it.
        AddProperty("Show in EventManager", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_show_event", true));

        // Group starts null and is hidden; its changes drive class membership and behavior syncing
        // in PropertyUpdated.
        KProperty group = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "lbl_dsp_group", null);
        group.showInInspector = false;
        AddProperty("Group", group);

        // Camera--------------------------------------------------------------

        Dictionary<string, object> smoothCamMode = new Dictionary<string, object>();
        // SmoothChaseCam and ChaseCam compare against "Fixed Orientation"; any other value,
        // including null, asks the camera to orient to the object.
        smoothCamMode.Add("listMembers", new string[] { "Fixed Orientation", "Orientate to Object" });

        AddAction("SmoothChaseCam", new KProperty(KProperty.KPropertyGUI.List, "Camera", "lbl_dsp_smooth_cam", null, smoothCamMode));
        AddAction("ChaseCam", new KProperty(KProperty.KPropertyGUI.List, "Camera", "lbl_dsp_cam", null, smoothCamMode));
        // Camera actions with GUI type None take no argument and match the parameterless
        // SetCamPosition methods.
        AddAction("SmoothSetCamPosition", new KProperty(KProperty.KPropertyGUI.None, "Camera", "lbl_dsp_set_smooth_cam"));
        AddAction("SetCamPosition", new KProperty(KProperty.KPropertyGUI.None, "Camera", "lbl_dsp_set_cam_pos"));

        // Sound---------------------------------------------------------------

        AddAction("PlaySound", new KProperty(KProperty.KPropertyGUI.Sound, "Sound", "lbl_dsp_play_sound", null));

        // Object List---------------------------------------------------------

        Dictionary<string, object> listMembersAllowObjectGroups = new Dictionary<string, object>();
        // Object lists built from scene objects with removeSelf set; shared by SetPositionToObject
        // and FaceObject.
        listMembersAllowObjectGroups.Add("useSceneObjects", true);
        listMembersAllowObjectGroups.Add("removeSelf", true);
        AddAction("SetPositionToObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_obj_set_pos", null, listMembersAllowObjectGroups));


        // Movement------------------------------------------------------------

        Dictionary<string, object> ovTimeSpecs = new Dictionary<string, object>();
        // Units shown for the over-time actions, whose argument is a rate multiplied by
        // Time.deltaTime.
        ovTimeSpecs.Add("units", "m/s");

        Dictionary<string, object> mvSpeedProperty = new Dictionary<string, object>();
        // Units "m" label the instant MoveX and TranslateX actions, whose argument is a distance.
        mvSpeedProperty.Add("units", "m");
        // Eight speed multipliers default to 1.0. MoveSpeed* scale the MoveXOverTime actions and
        // TranslateSpeed* scale the TranslateXOverTime actions, while the ChangeX actions add to
        // them.
        KProperty mvSpeedUp = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_up", 1.0f);
        KProperty mvSpeedDown = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_down", 1.0f);
        KProperty mvSpeedLeft = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_left", 1.0f);
        KProperty mvSpeedRight = new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_move_speed_right", 1.0f);
        KProperty movementMvSpeedUp = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_up", 1.0f);
        KProperty movementMvSpeedDown = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_down", 1.0f);
        KProperty movementMvSpeedLeft = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_left", 1.0f);
        KProperty movementMvSpeedRight = new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_move_speed_right", 1.0f);

        Dictionary<string, object> sliderSpecs = new Dictionary<string, object>();
        // Slider range -10 to 10 in 0.01 steps for the amount a ChangeX action adds to a
        // multiplier.
        sliderSpecs.Add("lowerBound", -10f);
        sliderSpecs.Add("upperBound", 10f);
        sliderSpecs.Add("stepSize", 0.01f);
        sliderSpecs.Add("units", "m/s");

        // The multipliers stay out of the inspector; they are meant to change only through the
        // Change actions at runtime.
        mvSpeedUp.showInInspector = false;
        mvSpeedDown.showInInspector = false;
        mvSpeedLeft.showInInspector = false;
        mvSpeedRight.showInInspector = false;
        movementMvSpeedUp.showInInspector = false;
        movementMvSpeedDown.showInInspector = false;
        movementMvSpeedLeft.showInInspector = false;
        movementMvSpeedRight.showInInspector = false;

        // The property keys, not the display labels, are what GetProperty uses in the over-time
        // and Change methods, so renaming a key breaks those lookups.
        AddProperty("MoveSpeedUp", mvSpeedUp);
        AddProperty("MoveSpeedDown", mvSpeedDown);
        AddProperty("MoveSpeedLeft", mvSpeedLeft);
        AddProperty("MoveSpeedRight", mvSpeedRight);
        AddProperty("TranslateSpeedUp", movementMvSpeedUp);
        AddProperty("TranslateSpeedDown", movementMvSpeedDown);
        AddProperty("TranslateSpeedLeft", movementMvSpeedLeft);
        AddProperty("TranslateSpeedRight", movementMvSpeedRight);

        AddAction("ChangeMoveSpeedUp", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_up", 1.0f, sliderSpecs));
        AddAction("ChangeMoveSpeedDown", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_down", 1.0f, sliderSpecs));
        AddAction("ChangeMoveSpeedLeft", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_left", 1.0f, sliderSpecs));
        AddAction("ChangeMoveSpeedRight", new KProperty(KProperty.KPropertyGUI.Slider, "Position", "lbl_dsp_change_move_speed_right", 1.0f, sliderSpecs));
        AddAction("ChangeTranslateSpeedUp", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_fwd", 1.0f, sliderSpecs));
        AddAction("ChangeTranslateSpeedDown", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_back", 1.0f, sliderSpecs));
        AddAction("ChangeTranslateSpeedLeft", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_left_side", 1.0f, sliderSpecs));
        AddAction("ChangeTranslateSpeedRight", new KProperty(KProperty.KPropertyGUI.Slider, "Movement", "lbl_dsp_change_translate_speed_right_side", 1.0f, sliderSpecs));

        // Instant moves shift localPosition along the world-aligned x or y axis, ignoring the
        // object's rotation.
        AddAction("MoveUp", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_up", null, mvSpeedProperty));
        AddAction("MoveDown", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_down", null, mvSpeedProperty));
        AddAction("MoveLeft", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_left", null, mvSpeedProperty));
        AddAction("MoveRight", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_right", null, mvSpeedProperty));

        // Over-time moves take a rate per second and are multiplied by the matching MoveSpeed
        // multiplier.
        AddAction("MoveUpOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_up_time", null, ovTimeSpecs));
        AddAction("MoveDownOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_down_time", null, ovTimeSpecs));
        AddAction("MoveLeftOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_left_time", null, ovTimeSpecs));
        AddAction("MoveRightOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_move_right_time", null, ovTimeSpecs));

        // Translate actions move in the object's own rotated frame, unlike the Move actions.
        AddAction("TranslateUp", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_fwd", null, mvSpeedProperty));
        AddAction("TranslateDown", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_back", null, mvSpeedProperty));
        AddAction("TranslateLeft", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_left_side", null, mvSpeedProperty));
        AddAction("TranslateRight", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_right_side", null, mvSpeedProperty));

        AddAction("TranslateUpOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_fwd_time", null, ovTimeSpecs));
        AddAction("TranslateDownOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_back_time", null, ovTimeSpecs));
        AddAction("TranslateLeftOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_left_side_time", null, ovTimeSpecs));
        AddAction("TranslateRightOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Movement", "lbl_dsp_move_right_side_time", null, ovTimeSpecs));

        Dictionary<string, object> angleTimeSpecs = new Dictionary<string, object>();
        // Separate unit specs label rotation rates and instant angles.
        angleTimeSpecs.Add("units", "degrees/s");

        Dictionary <string, object> angleSpecs = new Dictionary<string, object>();
        angleSpecs.Add("units", "degrees");

        // The counter-clockwise actions rotate by positive z degrees and the clockwise ones by
        // negative z degrees.
        AddAction("RotateCounterClockwiseOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_counter_time", null, angleTimeSpecs));
        AddAction("RotateClockwiseOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_clock_time", null, angleTimeSpecs));
        AddAction("RotateCounterClockwise", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_counter", null, angleSpecs));
        AddAction("RotateClockwise", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_rot_clock", null, angleSpecs));
        AddAction("FaceObject", new KProperty(KProperty.KPropertyGUI.List, "Angle", "lbl_dsp_face", null, listMembersAllowObjectGroups));

        Dictionary<string, object> sizeSpecs = new Dictionary<string, object>();
        // Size changes are in percent; Grow and Shrink turn them into absolute scale steps of
        // p/100.
        sizeSpecs.Add("units", "%");

        Dictionary<string, object> sizeTimeSpecs = new Dictionary<string, object>();
        sizeTimeSpecs.Add("units", "%/s");

        AddAction("Grow", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_grow", null, sizeSpecs));
        AddAction("Shrink", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_shrink", null, sizeSpecs));
        AddAction("GrowOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_grow_time", null, sizeTimeSpecs));
        AddAction("ShrinkOverTime", new KProperty(KProperty.KPropertyGUI.Number, "Size", "lbl_dsp_shrink_time", null, sizeTimeSpecs));

        // Clone---------------------------------------------------------------

        Dictionary<string, object> duplicate = new Dictionary<string, object>();
        // The clone list has useSceneObjects but no removeSelf entry, unlike the other object
        // lists.
        duplicate.Add("useSceneObjects", true);
        AddAction("CloneObject", new KProperty(KProperty.KPropertyGUI.List, "Clone", "lbl_dsp_clone", null, duplicate));
        // RemoveClone takes no argument and only acts on objects created at runtime.
        AddAction("RemoveClone", new KProperty(KProperty.KPropertyGUI.None, "Clone", "lbl_dsp_remove", null));

        // Sensing-------------------------------------------------------------

        Dictionary<string, object> condition = new Dictionary<string, object>();
        // Comparison conditions list scene objects without self and also allow object groups.
        condition.Add("useSceneObjects", true);
        condition.Add("removeSelf", true);
        condition.Add("allowObjectGroups", true);

        AddCondition("IsAboveObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_above", null, condition));
        AddCondition("IsBelowObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_below", null, condition));
        AddCondition("IsLeftOfObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_left", null, condition));
        AddCondition("IsRightOfObject", new KProperty(KProperty.KPropertyGUI.List, "Position", "lbl_dsp_is_right", null, condition));
        // Coordinate conditions compare against a single number on the object's local x or y axis.
        AddCondition("IsAboveCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_above_coord", null));
        AddCondition("IsBelowCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_below_coord", null));
        AddCondition("IsLeftOfCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_left_coord", null));
        AddCondition("IsRightOfCoordinate", new KProperty(KProperty.KPropertyGUI.Number, "Position", "lbl_dsp_is_right_coord", null));

        // Angle conditions compare against a z angle normalized into 0 to 360.
        AddCondition("IsAngleGreaterThan", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_is_gr", null));
        AddCondition("IsAngleLessThan", new KProperty(KProperty.KPropertyGUI.Number, "Angle", "lbl_dsp_is_ls", null));

        // CollidedWithObject reports a contact begun this tick; IsTouchingObject reports any
        // contact still going on.
        AddCondition("CollidedWithObject", new KProperty(KProperty.KPropertyGUI.List, "Sensing", "lbl_dsp_is_col", null, condition));
        AddCondition("IsTouchingObject", new KProperty(KProperty.KPropertyGUI.List, "Sensing", "lbl_dsp_is_touch", null, condition));
        // The touch conditions take no argument and read the pointer flags latched by
        // EventManagerTick.
        AddCondition("TouchDown", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_down"));
        AddCondition("TouchHeld", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_held"));
        AddCondition("TouchUp", new KProperty(KProperty.KPropertyGUI.None, "Sensing", "lbl_dsp_touch_up"));
        // Bool conditions compare the measured state with the chosen value, so one condition tests
        // both seen and unseen.
        AddCondition("IsSeen", new KProperty(KProperty.KPropertyGUI.Bool, "Sensing", "lbl_dsp_seen", null));
        AddCondition("IsHidden", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_hidden", null));
        AddCondition("LargerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_larger", null, condition));
        AddCondition("SmallerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_smaller", null, condition));
        AddCondition("TallerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_taller", null, condition));
        AddCondition("ShorterThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_shorter", null, condition));
        AddCondition("WiderThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_wider", null, condition));
        AddCondition("NarrowerThan", new KProperty(KProperty.KPropertyGUI.List, "Size", "lbl_dsp_narrow", null, condition));

        // Lifetime conditions compare seconds since runtime last toggled, using strict
        // inequalities.
        AddCondition("ExistedLongerThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_longer", null));
        AddCondition("ExistedShorterThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_shorter", null));

        // Physical------------------------------------------------------------
        AddCondition("IsSolid", new KProperty(KProperty.KPropertyGUI.Bool, "Physical", "lbl_dsp_solid", null));

        // The ObjectBase mask is what group syncing in PropertyUpdated checks to skip base
        // behaviors when copying behaviors between objects.
        attributeMask = BehaviorAttribute.ObjectBase;
        behaviorName = "Base";
        behaviorClassName = "KBaseBehavior";
        version = new int[] { 2, 0, 0 };
        // Contact lists are rebuilt here so setup starts with empty contacts.
        collidedWithObject = new List<KObject>();
        touchingObject = new List<KObject>();

        // Needs the environment manager and its UIObjects to exist at setup; the camera is taken
        // from UIObjects or its parents.
        sceneUICamera = KBaseEnviromentManager.GetInstance().UIObjects.GetComponentInParent<Camera>();
    }

    /// <summary>
    /// Applies the named property's current value to the scene object. The switch picks the target:
    /// transform, collider, layer and parent, renderers, or group membership. Unlisted names only
    /// refresh the manipulator. Every case ends in RefreshManipulator except the duplicate-name
    /// return.
    /// </summary>
    public override void PropertyUpdated(string propertyName)
    {
        // A null or empty name carries no property to apply and is ignored.
        if (String.IsNullOrEmpty(propertyName)) return;

        // Editor will call updates before enviroment manager is ready
        if (KBaseEnviromentManager.GetInstance() == null || KBaseEnviromentManager.GetInstance().groupManager == null) return;

        switch (propertyName)
        {
            case "Name":
                // Trailing '|' characters are removed before whitespace; for example "Ship |"
                // becomes "Ship " and then "Ship".
                string newName = GetProperty("Name").value.ToString().TrimEnd('|').Trim();
                if (!gameObject.name.Equals(newName.Trim()))
                {
                    // Renaming only happens while neither this behavior nor the environment runs;
                    // at runtime the property changes but the gameObject keeps its name.
                    if (!behaviorRunning)
                    {
                        if (!KBaseEnviromentManager.GetInstance().IsRunning)
                        {
                            // Counts scene objects whose trimmed Name equals the new name. One
                            // match is allowed; a second reverts the Name property to the current
                            // gameObject name and returns before the manipulator is refreshed.
                            int nameCount = 0;
                            for (int i = 0; i < environmentManager.GameObjects.Count; i++)
                            {
                                if (newName == environmentManager.GameObjects[i].Name.Trim())
                                {
                                    nameCount++;
                                    if (nameCount > 1)
                                    {
                                        SetProperty("Name", gameObject.name.Trim());
                                        return;
                                    }
                                }
                            }
                            // Only when no second match exists does the gameObject take the new
                            // name.
                            gameObject.name = newName.Trim();
                            KBaseEnviromentManager.GetInstance().RefreshManipulator();
                        }
                    }
                }
                break;
            case "Position":
                // A null Position leaves the transform untouched.
                if (GetProperty("Position").value != null)
                {
                    Vector3 curPos = (Vector3)GetProperty("Position").value;
                    // Sprites take x and y from Position but derive z from Depth Index as -0.001
                    // per step, so a depth of 5 gives z = -0.005. If the value does not parse, or
                    // the property is missing, the current z is kept. Other objects take the whole
                    // vector.
                    if (GetComponent<KSpriteBehavior>() != null)
                    {
                        if (GetProperty("Depth Index") != null)
                        {
                            int depthIndex = 0;
                            if (GetProperty("Depth Index") != null)
                            {
                                if (int.TryParse(GetProperty("Depth Index").value.ToString(), out depthIndex))
                                {
                                    gameObject.transform.localPosition = new Vector3(curPos.x, curPos.y, -.001f * depthIndex);
                                }
                                else
                                {
                                    gameObject.transform.localPosition = new Vector3(curPos.x, curPos.y, gameObject.transform.localPosition.z);
                                }
                            }
                        }
                        else
                        {
                            gameObject.transform.localPosition = new Vector3(curPos.x, curPos.y, gameObject.transform.localPosition.z);
                        }
                    }
                    else
                    {
                        gameObject.transform.localPosition = curPos;
                    }
                }
                break;
            case "Rotation":
                float value;
                // Parsing through ToString accepts float and numeric-string values; an unparseable
                // value leaves the angle alone. Only z is set, and x and y are forced to zero.
                if (System.Single.TryParse(GetProperty("Rotation").value.ToString(), out value))
                {
                    gameObject.transform.eulerAngles = new Vector3(0f, 0f, value);
                }
                break;
            case "Scale":
                if (GetProperty("Scale").value != null)
                {
                    Vector3 newScale = (Vector3)GetProperty("Scale").value;
                    newScale.z = 1f; //Enforce Z value
                    // X and y are capped at 999 with no lower bound; for example (1200, 3) becomes
                    // (999, 3).
                    if (newScale.x > 999f)
                    {
                        newScale.x = 999f;
                    }

                    if (newScale.y > 999f)
                    {
                        newScale.y = 999f;
                    }
                    gameObject.transform.localScale = newScale;

                    // Listeners run after the new scale is on the transform, so they see the
                    // applied value.
                    if (onRescale != null)
                    {
                        onRescale();
                    }
                }
                break;
            case "Material":
                {
                    // "None" clears the shared material; any other name is looked up in
                    // MaterialManager. Only the first Collider2D from GetComponent is changed, and
                    // an object without one is left as is.
                    string matVal = (string)GetProperty("Material").value;
                    if (matVal == "None")
                    {
                        if (gameObject.GetComponent<Collider2D>() != null)
                        {
                            gameObject.GetComponent<Collider2D>().sharedMaterial = null;
                        }
                    }
                    else
                    {
                        if (gameObject.GetComponent<Collider2D>() != null)
                        {
                            gameObject.GetComponent<Collider2D>().sharedMaterial = GalnoVo.MaterialManager.I.GetMaterialByName(matVal);
                        }
                    }
                }
                break;
            case "Layer":
                {
                    // Null cameras and parent plus toLayer -1 mark "not resolved"; the move
                    // further down runs only if all four get resolved.
                    Camera fromCamera = null;
                    Camera toCamera = null;
                    int toLayer = -1;
                    Transform toParent = null;

                    // If the object is a member of a grouping then we need to skip this since the layer change coming from a grouping move
                    if (KBaseEnviromentManager.GetInstance().groupManager.IsObjectGrouped(ThisObject)) break;

                    //Find which camea has been used
                    if (gameObject.layer == KConstants.SceneDefaultLayer || gameObject.layer == KConstants.SceneBGLayer)
                    {
                        fromCamera = Camera.main;
                    }
                    else if (gameObject.layer == KConstants.SceneUILayer)
                    {
                        fromCamera = sceneUICamera;
                    }

                    //Determin New Layer
                    if (GetProperty("Layer").value.Equals("Scene"))
                    {
                        toCamera = Camera.main;
                        toLayer = KConstants.SceneDefaultLayer;
                        toParent = KBaseEnviromentManager.GetInstance().rootObject.transform;
                    }
                    else if (GetProperty("Layer").value.Equals("User Interface"))
                    {
                        toCamera = sceneUICamera;

                        //Objects on the UI layer are temporarily moved over to the default layer during the makers runtime
                        toLayer = ((behaviorRunning || !environmentManager.IsMaker()) ? KConstants.SceneUILayer : KConstants.SceneDefaultLayer);
                        // UI objects are parented under UIObjects whichever of the two layers is
                        // chosen above.
                        toParent = KBaseEnviromentManager.GetInstance().UIObjects.transform;
                    }
                    else if (GetProperty("Layer").value.Equals("Background"))
                    {
                        toCamera = Camera.main;
                        toLayer = KConstants.SceneBGLayer;
                        toParent = KBaseEnviromentManager.GetInstance().rootObject.transform;
                    }

                    //Move Object
                    if (fromCamera != null && toCamera != null && toParent != null && toLayer != -1)
                    {
                        // The order matters: move and re-layer first, then tell the environment
                        // manager which cameras were involved, then re-apply Depth Index so sprite
                        // z follows the new parent.
                        MoveObjectBasedOnLayerChange(fromCamera, toCamera, toLayer, toParent);
                        KBaseEnviromentManager.GetInstance().SelectedObjectLayerChange(this, fromCamera, toCamera);
                        KSceneObject thisObj = GetComponent<KSceneObject>();
                        // This assumes a KSceneObject on the same object; every behavior gets a
                        // Depth Index update even if it has no such property.
                        foreach (KBehavior behavior in thisObj.Behaviors)
                        {
                            behavior.PropertyUpdated("Depth Index");
                        }
                        SetBasePropertiesToCurrentState(); //Layer Change Messes up SetProperty
                    }
                }
                break;
            case "Hidden":
                // Outside runtime the object stays fully rendered, because RuntimeToggledLogic
                // calls SetRender(true) when runtime stops.
                if (behaviorRunning)
                {
                    SetRender(!((bool)GetProperty("Hidden").value));
                }
                break;
            case "Group":
                string gname = (string)(GetProperty("Group").value);
                // The object leaves the old class only when the group really changed;
                // AddToObjectClass is called even if the value is unchanged or null.
                if (oldGroup != null && oldGroup != gname)
                {
                    KBaseEnviromentManager.GetInstance().RemoveFromObjectClass(oldGroup, ThisSceneObject);
                }

                KBaseEnviromentManager.GetInstance().AddToObjectClass(gname, ThisSceneObject);

                // Syncing is two-way. First every non-base behavior of this object is added to
                // class members missing one by that name. Then every non-base behavior of the
                // class's first member is added here. A new component gets shared property values
                // copied only when its source is MultipleAllowed and the property is flagged
                // multipleBehaviorSharedProperty.
                if (gname != null)
                {
                    List<KSceneObject> objectsInClass = KBaseEnviromentManager.GetInstance().GetObjectClass(gname);

                    foreach (KBehavior thisBehavior in ThisObject.Behaviors)
                    {
                        if ((thisBehavior.AttributeMask & BehaviorAttribute.ObjectBase) != 0) continue;

                        foreach (KSceneObject otherObject in objectsInClass)
                        {
                            if (otherObject.GetBehaviorByName(thisBehavior.BehaviorName) == null)
                            {
                                // Components are created from the class-name string, so
                                // BehaviorClassName must name a real component type.
                                KBehavior newBehavior = ComponentHelper.AddComponent(otherObject.gameObject, thisBehavior.BehaviorClassName) as KBehavior;

                                if ((thisBehavior.AttributeMask & BehaviorAttribute.MultipleAllowed) != 0)
                                {
                                    foreach (KProperty thisProperty in thisBehavior.Properties.Values)
                                    {
                                        if (thisProperty.multipleBehaviorSharedProperty)
                                        {
                                            object sharedValue = thisBehavior.GetProperty(thisProperty.propertyName).value;
                                            newBehavior.SetProperty(thisProperty.propertyName, sharedValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The first entry of the class list is the reference set of behaviors; this
                    // step needs the list to be non-empty.
                    KSceneObject objectWithAllBehaviors = objectsInClass[0];

                    foreach (KBehavior thisBehavior in objectWithAllBehaviors.Behaviors)
                    {
                        if ((thisBehavior.AttributeMask & BehaviorAttribute.ObjectBase) != 0) continue;
                        if (ThisObject.GetBehaviorByName(thisBehavior.BehaviorName) == null)
                        {
                            KBehavior newBehavior = ComponentHelper.AddComponent(gameObject, thisBehavior.BehaviorClassName) as KBehavior;
                            if ((thisBehavior.AttributeMask & BehaviorAttribute.MultipleAllowed) != 0)
                            {
                                foreach (KProperty thisProperty in thisBehavior.Properties.Values)
                                {
                                    if (thisProperty.multipleBehaviorSharedProperty)
                                    {
                                        object sharedValue = thisBehavior.GetProperty(thisProperty.propertyName).value;
                                        newBehavior.SetProperty(thisProperty.propertyName, sharedValue);
                                    }
                                }
                            }
                        }
                    }
                }

                // Recorded after syncing so the next group change can remove the object from this
                // class.
                oldGroup = gname;
                break;
        }

        KBaseEnviromentManager.GetInstance().RefreshManipulator();
    }

    /// <summary>
    /// Re-homes the object for a layer change. It sets the layer, reparents under the new root,
    /// keeps the object at the same screen position when not loading a saved state, then gives the
    /// new layer to all descendants unless the object carries a KJoinBehavior.
    /// </summary>
    void MoveObjectBasedOnLayerChange(Camera fromCamera, Camera toCamera, int newLayer, Transform newParent)
    {
        gameObject.layer = newLayer;

        KJoinBehavior comp = null;
        if (gameObject.transform.parent != null)
        {
            comp = gameObject.transform.parent.GetComponent<KJoinBehavior>();
        }
        // SetParent with one argument keeps the world position, so the screen conversion below
        // starts from where the object was drawn.
        gameObject.transform.SetParent(newParent);

        // While a saved state loads, positions are already correct for the target layer and are
        // not converted.
        if (!KSavedStateManager.GetInstance().IsLoading)
        {
            // Round trip through screen space: world to screen on the old camera, screen to world
            // on the new one, with z then set to 0. The object stays at the same place on screen.
            Vector3 screenPos = fromCamera.WorldToScreenPoint(gameObject.transform.position);
            screenPos = toCamera.ScreenToWorldPoint(screenPos);
            screenPos.z = 0;
            gameObject.transform.position = screenPos;
        }

        // A KJoinBehavior on the object leaves child layers untouched. Otherwise every descendant,
        // inactive ones included, plus the object itself gets the new layer.
        comp = gameObject.GetComponent<KJoinBehavior>();
        if (comp == null)
        {
            Transform[] componentTransforms = gameObject.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in componentTransforms)
            {
                t.gameObject.layer = newLayer;
            }
            gameObject.layer = newLayer;
        }
    }

    /// <summary>
    /// Shows or hides the object and every descendant, inactive ones included. Renderers and UI
    /// Images are toggled, and so are 2D colliders, so a hidden object also stops colliding.
    /// </summary>
    void SetRender(bool enabled)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer render in renderers)
        {
            // Renderers on objects that also have a LineRenderer are left as they are.
            if (render.GetComponent<LineRenderer>() != null)
            {
                continue;
            }
            render.enabled = enabled;
        }

        UnityEngine.UI.Image[] images = gameObject.GetComponentsInChildren<UnityEngine.UI.Image>(true);
        foreach (UnityEngine.UI.Image image in images)
        {
            image.enabled = enabled;
        }

        Collider2D[] colliders = gameObject.GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = enabled;
        }
    }
    
    /// <summary>
    /// Clears input flags and contact lists so a re-enabled object does not report presses or
    /// contacts from before it was disabled.
    /// </summary>
    void OnDisable()
    {
        clicked = updateClicked = false;
        clickReleased = updateClickRelease = false;
        pressed = false;
        collidedWithObject = new List<KObject>();
        touchingObject = new List<KObject>();
    }

    /// <summary>
    /// Transform snapshots taken at the start of a manipulator gesture or drag.
    /// </summary>
    Vector3 oldPos = new Vector3();
    Vector3 oldScale = new Vector3();
    float oldRotation = 0;

    void OnObjectManipulatorGestureBegan()
    {
        oldPos = gameObject.transform.position;
        oldScale = gameObject.transform.localScale;
        oldRotation = gameObject.transform.eulerAngles.z;
    }

    void OnObjectManipulatorGestureEnded()
    {
    }

    /// <summary>
    /// True from a running press or drag start until the pointer is released or the drag ends.
    /// </summary>
    bool inDrag = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Presses made while the behavior is not running are ignored, so editor clicks never
        // trigger TouchDown or TouchHeld.
        if (behaviorRunning)
        {
            clicked = true;
            pressed = true;
            inDrag = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Release is recorded whether or not the behavior runs; TouchUp still only reports it
        // through the latched flag.
        clickReleased = true;
        inDrag = false;
        pressed = false;
    }

    #region Dragging

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Takes the same snapshot as OnObjectManipulatorGestureBegan, for drags started through
        // the EventSystem.
        oldPos = gameObject.transform.position;
        oldScale = gameObject.transform.localScale;
        oldRotation = gameObject.transform.eulerAngles.z;
        inDrag = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        inDrag = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
    }
    #endregion

    /// <summary>
    /// Adds a contact unless already present, so one object appears at most once per late tick.
    /// </summary>
    void AddToCollisions(KObject obj)
    {
        if (!collidedWithObject.Contains(obj))
        {
            collidedWithObject.Add(obj);
        }
    }

    /// <summary>
    /// Adds a current contact once; the repeated stay callbacks do not create duplicates.
    /// </summary>
    void AddToTouches(KObject obj)
    {
        if (!touchingObject.Contains(obj))
        {
            touchingObject.Add(obj);
        }
    }

    /// <summary>
    /// Since the list holds each object once, removing one occurrence ends that contact.
    /// </summary>
    void RemoveFromTouching(KObject obj)
    {
        if (touchingObject.Contains(obj))
        {
            touchingObject.Remove(obj);
        }
    }

    /// <summary>
    /// Trigger entry counts as both a new collision and a touch; stay only refreshes the touch, and
    /// exit ends the touch without touching collidedWithObject.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        AddToCollisions(other.gameObject.GetComponent<KObject>());
        AddToTouches(other.gameObject.GetComponent<KObject>());
    }

    void OnTriggerStay2D(Collider2D other)
    {
        AddToTouches(other.gameObject.GetComponent<KObject>());
    }

    void OnTriggerExit2D(Collider2D other)
    {
        RemoveFromTouching(other.gameObject.GetComponent<KObject>());
    }

    /// <summary>
    /// Solid collisions feed the same lists as triggers, so the conditions cannot tell the two
    /// apart.
    /// </summary>
    void OnCollisionEnter2D(Collision2D other)
    {
        AddToCollisions(other.gameObject.GetComponent<KObject>());
        AddToTouches(other.gameObject.GetComponent<KObject>());
    }

    void OnCollisionStay2D(Collision2D other)
    {
        AddToTouches(other.gameObject.GetComponent<KObject>());
    }

    void OnCollisionExit2D(Collision2D other)
    {
        RemoveFromTouching(other.gameObject.GetComponent<KObject>());
    }

    /// <summary>
    /// Unity calls these when any renderer on the object becomes visible to, or hidden from, a
    /// camera.
    /// </summary>
    void OnBecameVisible()
    {
        inCameraView = true;
    }

    void OnBecameInvisible()
    {
        inCameraView = false;
    }

    /// <summary>
    /// Runs when runtime starts or stops. Starting applies the Solid property to the colliders.
    /// Stopping turns colliders into triggers, shows everything and drops all contacts. Either way
    /// the lifetime counter restarts at zero.
    /// </summary>
    protected override void RuntimeToggledLogic()
    {
        // The Solid value must be a boxed bool, or the cast throws.
        bool isSolid = (Boolean)GetProperty("Solid").value;
        if (behaviorRunning)
        {
            SetSolid(isSolid);
        }
        else
        {
            SetSolid(false);
            SetRender(true);
            collidedWithObject = new List<KObject>();
            touchingObject = new List<KObject>();
        }
        objectLifetime = 0;
    }

    public override void EventManagerTick()
    {
        // Both latched flags drop first, so each stays true for exactly one tick. A press between
        // ticks n and n+1 makes TouchDown true during tick n+1 only.
        updateClickRelease = updateClicked = false;

        if (clicked)
        {
            updateClicked = true;
            clicked = false;
        }

        if (clickReleased)
        {
            updateClickRelease = true;
            clickReleased = false;
        }

        // Each tick adds this frame's deltaTime, giving seconds since the last runtime toggle.
        objectLifetime += Time.deltaTime;
    }

    void LateUpdate()
    {
        // Writing the transform back every frame keeps the properties in step with movement made
        // outside SetProperty, such as physics or Translate.
        SetBasePropertiesToCurrentState();
    }

    public override void EventManagerLateTick()
    {
        // Clearing after the late tick limits CollidedWithObject to contacts begun since the
        // previous late tick.
        collidedWithObject = new List<KObject>();
    }

    /// <summary>
    /// Copies the local position, local scale and z angle into the base properties, then repeats
    /// this for every KBaseBehavior on descendant objects. The component's own object is skipped
    /// because GetComponentsInChildren also returns it.
    /// </summary>
    public void SetBasePropertiesToCurrentState()
    {
        SetProperty("Position", gameObject.transform.localPosition);
        SetProperty("Scale", gameObject.transform.localScale);
        SetProperty("Rotation", gameObject.transform.eulerAngles.z);

        KBaseBehavior[] baseBehaviors = gameObject.GetComponentsInChildren<KBaseBehavior>(true);
        foreach (KBaseBehavior baseBehavior in baseBehaviors)
        {
            if (gameObject != baseBehavior.gameObject)
            {
                baseBehavior.SetBasePropertiesToCurrentState();
            }
        }
    }

    /// <summary>
    /// Both creation paths sync properties from the transform the object was created with.
    /// </summary>
    public override void ObjectAddedToScene(Dictionary<string, object> object_def)
    {
        SetBasePropertiesToCurrentState();
    }

    public override void ObjectAddedToScene(string asset_uuid, string name)
    {
        SetBasePropertiesToCurrentState();
    }

    #region Property Accessors
    public string Name()
    {
        // Returns the stored name without surrounding whitespace; the property must hold a string.
        string name = (string)GetProperty("Name").value;
        return name.Trim();
    }

    /// <summary>
    /// Getters round to two decimals, so 3.14159 reads as 3.14. Setters change one component and
    /// write the whole vector back through SetProperty, so PropertyUpdated applies it.
    /// </summary>
    public float PositionX
    {
        get
        {
            return (float)Math.Round(((Vector3)GetProperty("Position").value).x, 2);
        }
        set
        {
            Vector3 thisPosition = (Vector3)GetProperty("Position").value;
            thisPosition.x = value;
            SetProperty("Position", thisPosition);
        }
    }

    /// <summary>
    /// Same pattern for y.
    /// </summary>
    public float PositionY
    {
        get
        {
            return (float)Math.Round(((Vector3)GetProperty("Position").value).y, 2);
        }
        set
        {
            Vector3 thisPosition = (Vector3)GetProperty("Position").value;
            thisPosition.y = value;
            SetProperty("Position", thisPosition);
        }
    }

    /// <summary>
    /// Same pattern for z; on sprites PropertyUpdated replaces z with the Depth Index value.
    /// </summary>
    public float PositionZ
    {
        get
        {
            return (float)Math.Round(((Vector3)GetProperty("Position").value).z, 2);
        }
        set
        {
            Vector3 thisPosition = (Vector3)GetProperty("Position").value;
            thisPosition.z = value;
            SetProperty("Position", thisPosition);
        }
    }

    /// <summary>
    /// Parses the stored value through ToString and rounds it to two decimals; an unparseable value
    /// reads as 0.
    /// </summary>
    public float Rotation
    {
        get
        {
            float angle;
            if (System.Single.TryParse(GetProperty("Rotation").value.ToString(), out angle))
            {
                return (float)System.Math.Round(angle, 2);
            }
            return 0.0f;
        }
        set
        {
            if (value.GetType() == typeof(string))
            {
                float angle;
                if (System.Single.TryParse(value.ToString(), out angle))
                {
                    SetProperty("Rotation", angle);
                }
            }
            else
            {
                SetProperty("Rotation", value);
            }
        }
    }

    /// <summary>
    /// Values above 999 are capped before storing, matching the cap in PropertyUpdated; there is no
    /// lower bound.
    /// </summary>
    public float ScaleX
    {
        get
        {
            return (float)Math.Round(((Vector3)GetProperty("Scale").value).x, 2);
        }
        set
        {
            Vector3 thisScale = (Vector3)GetProperty("Scale").value;

            if (value > 999)
            {
                value = 999;
            }
            thisScale.x = value;
            SetProperty("Scale", thisScale);
        }
    }

    /// <summary>
    /// Same cap and write-back as ScaleX, for the y component.
    /// </summary>
    public float ScaleY
    {
        get
        {
            return (float)Math.Round(((Vector3)GetProperty("Scale").value).y, 2);
        }
        set
        {
            Vector3 thisScale = (Vector3)GetProperty("Scale").value;

            if (value > 999)
            {
                value = 999;
            }

            thisScale.y = value;
            SetProperty("Scale", thisScale);
        }
    }

    #endregion Property Accessors

    #region Actions

    /// <summary>
    /// Only updates the property; the renderers change only while the behavior runs.
    /// </summary>
    public void SetHidden(bool b)
    {
        SetProperty("Hidden", b);
    }

    /// <summary>
    /// Solid means non-trigger. Only the Collider2D components on this object change, not those on
    /// its children.
    /// </summary>
    public void SetSolid(bool b)
    {
        Collider2D[] colliders = gameObject.GetComponents<Collider2D>();
        foreach (Collider2D thisCollider in colliders)
        {
            thisCollider.isTrigger = !b;
        }
    }

    /// <summary>
    /// A physics behavior also gets the new position as its lockPosition, so it keeps the object
    /// there.
    /// </summary>
    public void SetPosition(Vector3 v)
    {
        SetProperty("Position", v);
        KPhysicsBehavior physicsBehavior = ThisObject.GetComponent<KPhysicsBehavior>();
        if (physicsBehavior != null)
        {
            physicsBehavior.lockPosition = v;
        }
    }

    /// <summary>
    /// Works out where the target sits as seen from this object's layer. Same layer or a scene and
    /// background pair uses the target's world position. A UI target is converted through screen
    /// space to the main camera. A scene target is converted to the UI camera when this object is
    /// on the UI layer.
    /// </summary>
    public void SetPositionToObject(KSceneObject obj)
    {
        Vector3 position;

        if (gameObject.layer != obj.gameObject.layer)
        {
            if (obj.gameObject.layer == KConstants.SceneUILayer)
            {
                //Object is on the UI Layer, need to convert the position to the scene layer position based on screen position
                position = sceneUICamera.WorldToScreenPoint(obj.transform.position);
                position = Camera.main.ScreenToWorldPoint(position);
                position.z = 0;
            }
            else if ((gameObject.layer == KConstants.SceneDefaultLayer && obj.gameObject.layer == KConstants.SceneBGLayer) ||
                      gameObject.layer == KConstants.SceneBGLayer && obj.gameObject.layer == KConstants.SceneDefaultLayer)
            {
                position = obj.gameObject.transform.position;
            }
            else
            {
                //Object is on the Scene layer, need to convert position to the UI layer position based on screen position
                position = Camera.main.WorldToScreenPoint(obj.transform.position);
                position = sceneUICamera.ScreenToWorldPoint(position);
                position.z = 0;
            }
        }
        else
        {
            position = obj.gameObject.transform.position;
        }
        // X and y are multiplied by 0.1 before being stored as Position; for example a target at
        // world (20, -5) gives (2, -0.5).
        position = new Vector3(position.x * .1f, position.y * .1f, position.z);
        SetProperty("Position", position);

        KPhysicsBehavior physicsBehavior = ThisObject.GetComponent<KPhysicsBehavior>();
        if (physicsBehavior != null)
        {
            physicsBehavior.lockPosition = position;
        }
    }

    /// <summary>
    /// Instant moves add the distance to localPosition on the world-aligned axis and store it
    /// through SetProperty, so PropertyUpdated applies it.
    /// </summary>
    public void MoveUp(float m)
    {
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.y += m;
        SetProperty("Position", thisPosition);
    }

    public void MoveDown(float m)
    {
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.y -= m;
        SetProperty("Position", thisPosition);
    }

    public void MoveLeft(float m)
    {
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.x -= m;
        SetProperty("Position", thisPosition);
    }

    public void MoveRight(float m)
    {
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.x += m;
        SetProperty("Position", thisPosition);
    }

    public void MoveUpOverTime(float mps)
    {
        // The step is rate times frame time times multiplier; for example 2 per second at
        // deltaTime 0.02 with MoveSpeedUp 1.5 moves 0.06.
        float change = mps * Time.deltaTime * ((float)GetProperty("MoveSpeedUp").value);
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.y += change;
        SetProperty("Position", thisPosition);
    }

    public void MoveDownOverTime(float mps)
    {
        float change = mps * Time.deltaTime * ((float)GetProperty("MoveSpeedDown").value);
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.y -= change;
        SetProperty("Position", thisPosition);
    }

    public void MoveLeftOverTime(float mps)
    {
        float change = mps * Time.deltaTime * ((float)GetProperty("MoveSpeedLeft").value);
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.x -= change;
        SetProperty("Position", thisPosition);
    }

    public void MoveRightOverTime(float mps)
    {
        float change = mps * Time.deltaTime * ((float)GetProperty("MoveSpeedRight").value);
        Vector3 thisPosition = gameObject.transform.localPosition;
        thisPosition.x += change;
        SetProperty("Position", thisPosition);
    }

    public void ChangeMoveSpeedUp(float mps)
    {
        // Adds to the multiplier without clamping; for example 1.0 plus -1.5 gives -0.5, which
        // reverses the matching over-time move.
        SetProperty("MoveSpeedUp", ((float)GetProperty("MoveSpeedUp").value) + mps);
    }

    public void ChangeMoveSpeedDown(float mps)
    {
        SetProperty("MoveSpeedDown", ((float)GetProperty("MoveSpeedDown").value) + mps);
    }

    public void ChangeMoveSpeedLeft(float mps)
    {
        SetProperty("MoveSpeedLeft", ((float)GetProperty("MoveSpeedLeft").value) + mps);
    }

    public void ChangeMoveSpeedRight(float mps)
    {
        SetProperty("MoveSpeedRight", ((float)GetProperty("MoveSpeedRight").value) + mps);
    }

    public void Grow(float p)
    {
        // Percent is added as an absolute scale step on x and y, not multiplied in: scale (2, 2)
        // grown by 50 becomes (2.5, 2.5).
        float change = p / 100.0f;
        Vector3 thisScale = gameObject.transform.localScale;
        thisScale.x += change;
        thisScale.y += change;
        SetProperty("Scale", thisScale);
    }

    public void Shrink(float p)
    {
        // Subtraction is not clamped, so Shrink can take the scale to zero or below;
        // PropertyUpdated only caps values from above.
        float change = p / 100.0f;
        Vector3 thisScale = gameObject.transform.localScale;
        thisScale.x -= change;
        thisScale.y -= change;
        SetProperty("Scale", thisScale);
    }

    public void GrowOverTime(float p)
    {
        // Rate in percent per second times frame time; for example 50 %/s at deltaTime 0.02 adds
        // 0.01 to each axis.
        float change = (p / 100.0f) * Time.deltaTime;
        Vector3 thisScale = gameObject.transform.localScale;
        thisScale.x += change;
        thisScale.y += change;
        SetProperty("Scale", thisScale);
    }

    public void ShrinkOverTime(float p)
    {
        float change = (p / 100.0f) * Time.deltaTime;
        Vector3 thisScale = gameObject.transform.localScale;
        thisScale.x -= change;
        thisScale.y -= change;
        SetProperty("Scale", thisScale);
    }

    public void SetRotation(float r)
    {
        SetProperty("Rotation", r);
    }

    /// <summary>
    /// Turns the object part of the way toward another object each call. Across layers, each
    /// position goes to screen space through its own camera (layers 0, 11 and 12 use the main
    /// camera, any other uses sceneUICamera), and both come back through the main camera.
    /// </summary>
    public void FaceObject(KObject obj)
    {
        Vector3 vectorToTarget;

        if (gameObject.layer != obj.gameObject.layer)
        {
            Vector3 myPos = ((gameObject.layer == 0 || gameObject.layer == 11 || gameObject.layer == 12) ? Camera.main : sceneUICamera)
                                .WorldToScreenPoint(transform.position);
            Vector3 targetPos = ((obj.gameObject.layer == 0 || obj.gameObject.layer == 11 || obj.gameObject.layer == 12) ? Camera.main : sceneUICamera)
                                    .WorldToScreenPoint(obj.gameObject.transform.position);

            myPos = Camera.main.ScreenToWorldPoint(myPos);
            targetPos = Camera.main.ScreenToWorldPoint(targetPos);
            vectorToTarget = targetPos - myPos;
        }
        else
        {
            vectorToTarget = obj.gameObject.transform.position - transform.position;
        }

        float speed = 20.0f;

        // LookRotation with forward as the view axis makes the object's local up point at the
        // target.
        Quaternion targetRotation = Quaternion.LookRotation(Vector3.forward, vectorToTarget);
        // The blend fraction is min(20 × deltaTime, 1): at deltaTime 0.02 the object covers 40% of
        // the remaining turn, and at 0.05 or more it snaps.
        float time = Mathf.Min(speed * Time.deltaTime, 1.0f);
        Quaternion rotation = Quaternion.Lerp(transform.rotation, targetRotation, time);

        SetProperty("Rotation", rotation.eulerAngles.z);
    }

    public void TranslateUp(float meters)
    {
        // Translate moves in the object's own rotated frame, and the distance is scaled by 10; for
        // example 1.5 moves 15 units along its up axis. The properties catch up in LateUpdate.
        gameObject.transform.Translate(new Vector3(0, meters * 10f, 0));
    }

    public void TranslateDown(float meters)
    {
        gameObject.transform.Translate(new Vector3(0, -meters * 10f, 0));
    }

    public void TranslateLeft(float meters)
    {
        gameObject.transform.Translate(new Vector3(-meters * 10f, 0, 0));
    }

    public void TranslateRight(float meters)
    {
        gameObject.transform.Translate(new Vector3(meters * 10f, 0, 0));
    }

    public void RotateCounterClockwise(float degrees)
    {
        // After rotating, the resulting z angle is copied into Rotation so the property agrees
        // with the transform.
        gameObject.transform.Rotate(new Vector3(0f, 0f, degrees));
        SetProperty("Rotation", gameObject.transform.eulerAngles.z);
    }

    public void RotateClockwise(float degrees)
    {
        gameObject.transform.Rotate(new Vector3(0f, 0f, -degrees));
        SetProperty("Rotation", gameObject.transform.eulerAngles.z);
    }

    public void TranslateUpOverTime(float mps)
    {
        // The rate is scaled by 10, by frame time and by the TranslateSpeed multiplier; for
        // example 1 at deltaTime 0.02 with multiplier 2 moves 0.4 units.
        gameObject.transform.Translate(new Vector3(0, mps * 10f, 0) * Time.deltaTime * ((float)GetProperty("TranslateSpeedUp").value));
    }

    public void TranslateDownOverTime(float mps)
    {
        gameObject.transform.Translate(new Vector3(0, -mps * 10f, 0) * Time.deltaTime * ((float)GetProperty("TranslateSpeedDown").value));
    }

    public void TranslateLeftOverTime(float mps)
    {
        gameObject.transform.Translate(new Vector3(-mps * 10f, 0, 0) * Time.deltaTime * ((float)GetProperty("TranslateSpeedLeft").value));
    }

    public void TranslateRightOverTime(float mps)
    {
        gameObject.transform.Translate(new Vector3(mps * 10f, 0, 0) * Time.deltaTime * ((float)GetProperty("TranslateSpeedRight").value));
    }

    public void ChangeTranslateSpeedUp(float mps)
    {
        // Adds to the translate multiplier with no clamp, in the same way as the MoveSpeed
        // changes.
        SetProperty("TranslateSpeedUp", ((float)GetProperty("TranslateSpeedUp").value) + mps);
    }

    public void ChangeTranslateSpeedDown(float mps)
    {
        SetProperty("TranslateSpeedDown", ((float)GetProperty("TranslateSpeedDown").value) + mps);
    }

    public void ChangeTranslateSpeedLeft(float mps)
    {
        SetProperty("TranslateSpeedLeft", ((float)GetProperty("TranslateSpeedLeft").value) + mps);
    }

    public void ChangeTranslateSpeedRight(float mps)
    {
        SetProperty("TranslateSpeedRight", ((float)GetProperty("TranslateSpeedRight").value) + mps);
    }

    public void RotateCounterClockwiseOverTime(float degrees)
    {
        // Degrees per second times frame time; 90 at deltaTime 0.02 turns 1.8 degrees.
        gameObject.transform.Rotate(new Vector3(0f, 0f, degrees) * Time.deltaTime);
        SetProperty("Rotation", gameObject.transform.eulerAngles.z);
    }

    public void RotateClockwiseOverTime(float degrees)
    {
        gameObject.transform.Rotate(new Vector3(0f, 0f, -degrees) * Time.deltaTime);
        SetProperty("Rotation", gameObject.transform.eulerAngles.z);
    }

    public void SetScale(Vector3 v)
    {
        SetProperty("Scale", v);
    }

    public void SetMaterial(string m)
    {
        SetProperty("Material", m);
    }

    public void SmoothChaseCam(string s)
    {
        // Needs a KCameraBehavior on the main camera. The second argument is true for the smooth
        // variant, and the third is true unless the mode is "Fixed Orientation".
        KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
        cam.SetFollowObject(gameObject, true, s != "Fixed Orientation");
    }

    public void ChaseCam(string s)
    {
        // Same as SmoothChaseCam with smoothing off.
        KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
        cam.SetFollowObject(gameObject, false, s != "Fixed Orientation");
    }

    public void SetCamPosition()
    {
        // Passes the transform itself with smoothing off; the smooth variant below passes true.
        KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
        cam.SetCameraPosition(gameObject.transform, false);
    }

    public void SmoothSetCamPosition()
    {
        KCameraBehavior cam = Camera.main.gameObject.GetComponent<KCameraBehavior>();
        cam.SetCameraPosition(gameObject.transform, true);
    }

    public void PlaySound(AudioClip clip)
    {
        // Plays the clip through the shared AudioManager at this object's current world position.
        GalnoVo.AudioManager.I.PlayClipAtPoint(clip, transform.position);
    }

    public void CloneObject(KSceneObject objToClone)
    {
        // Duplicates the chosen object and passes this object as the third argument of
        // DuplicateObject.
        environmentManager.DuplicateObject(objToClone, true, ThisObject);
    }

    public void RemoveClone()
    {
        // Objects placed in the editor are never removed; only those flagged createdAtRuntime are.
        if (ThisObject.createdAtRuntime)
        {
            environmentManager.RemoveObject(ThisObject, false);
        }
    }
    #endregion Actions

    #region Conditions

    public bool IsMaterial(string m)
    {
        bool temp = true;
        // Exact, case-sensitive comparison of the stored material name; the stored value must be a
        // string.
        if (((string)GetProperty("Material").value).Equals(m) == temp)
        {
            return temp;
        }

        temp = false;
        return temp;
    }

    public bool IsAboveObject(KObject otherObject)
    {
        // The position conditions compare localPosition, meaning each object's offset from its own
        // parent; equal values count as neither above nor below.
        return (this.transform.localPosition.y > otherObject.transform.localPosition.y);
    }

    public bool IsBelowObject(KObject otherObject)
    {
        return (this.transform.localPosition.y < otherObject.transform.localPosition.y);
    }

    public bool IsLeftOfObject(KObject otherObject)
    {
        return (this.transform.localPosition.x < otherObject.transform.localPosition.x);
    }

    public bool IsRightOfObject(KObject otherObject)
    {
        return (this.transform.localPosition.x > otherObject.transform.localPosition.x);
    }

    public bool IsAboveCoordinate(float coord)
    {
        // Strict comparison against the object's local axis; a value equal to the coordinate
        // returns false in both directions.
        return (this.transform.localPosition.y > coord);
    }

    public bool IsBelowCoordinate(float coord)
    {
        return (this.transform.localPosition.y < coord);
    }

    public bool IsLeftOfCoordinate(float coord)
    {
        return (this.transform.localPosition.x < coord);
    }

    public bool IsRightOfCoordinate(float coord)
    {
        return (this.transform.localPosition.x > coord);
    }

    public bool IsAngleGreaterThan(float degree)
    {
        // The angle is brought into 0 to 360 before comparing; for example an object at 350
        // degrees is greater than 10 and not less than 10.
        float angle = gameObject.transform.eulerAngles.z % 360;
        if (angle < 0)
        {
            angle = 360 + angle;
        }
        return angle > degree;
    }

    public bool IsAngleLessThan(float degree)
    {
        float angle = gameObject.transform.eulerAngles.z % 360;
        if (angle < 0)
        {
            angle = 360 + angle;
        }
        return angle < degree;
    }

    public bool IsSolid(bool b)
    {
        // Solid when the first Collider2D is not a trigger; the object must have a Collider2D.
        return !gameObject.GetComponent<Collider2D>().isTrigger;
    }

    public bool CollidedWithObject(KObject otherObject)
    {
        // Linear scan of contacts begun since the last late tick.
        foreach (KObject obj in collidedWithObject)
        {
            if (obj == otherObject)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsTouchingObject(KObject otherObject)
    {
        // Linear scan of contacts that are still going on.
        foreach (KObject obj in touchingObject)
        {
            if (obj == otherObject)
            {
                return true;
            }
        }
        return false;
    }

    public bool TouchDown()
    {
        bool value = true;
        // True only during the one tick after a running press.
        return updateClicked == value;
    }

    public bool TouchHeld()
    {
        bool value = true;
        // True every tick while a running press is held.
        return pressed == value;
    }

    public bool TouchUp()
    {
        bool value = true;
        // True only during the one tick after a release.
        return updateClickRelease == value;
    }

    /// <summary>
    /// Only the first cached renderer's enabled flag decides. If it is disabled, or there is no
    /// renderer, the object is treated as unseen. The bounds of all renderers are merged and tested
    /// for overlap with the main camera's viewport.
    /// </summary>
    public bool IsSeen(bool b)
    {
        // Cached on first use. The call without an argument skips inactive children, so renderers
        // inactive at that moment are never counted.
        if (rends == null)
        {
            rends = base.GetComponentsInChildren<Renderer>();
            
        }
        if (rends.Length > 0 && rends[0].enabled)
        {
            // The bounds start from ±10000 and grow outward to cover every renderer.
            Vector3 bmin = new Vector3(10000, 10000);
            Vector3 bmax = new Vector3(-10000, -10000);

            for (int i = 0; i < rends.Length; i++)
            {
                // The second check catches destroyed Unity renderers, which compare equal to null
                // while the C# reference still exists.
                if (rends[i] == null || rends[i].Equals(null))
                {
                    continue;
                }
                Renderer r = rends[i];
                if (bmin.x > r.bounds.min.x)
                {                 
                    bmin.x = r.bounds.min.x;
                }
                if (bmin.y > r.bounds.min.y)
                {                   
                    bmin.y = r.bounds.min.y;
                }
                if (bmax.x < r.bounds.max.x)
                {                   
                    bmax.x = r.bounds.max.x;
                }
                if (bmax.y < r.bounds.max.y)
                {                    
                    bmax.y = r.bounds.max.y;
                }
            }

            // Overlap test in viewport space, where the visible screen runs from 0 to 1. Bounds
            // reaching x from -0.2 to 0.1 still count as seen because the maximum is at least 0
            // and the minimum at most 1.
            Vector3 viewMax = Camera.main.WorldToViewportPoint(bmax);
            Vector3 viewMin = Camera.main.WorldToViewportPoint(bmin);

            inCameraView = (viewMax.x >= 0.0f && viewMin.x <= 1.0f && viewMax.y >= 0.0f && viewMin.y <= 1.0f);

            // Returns whether the measured visibility matches the requested value.
            return (inCameraView == b);
        }
        // No renderer, or a disabled first renderer, counts as unseen, so the result is true only
        // when b is false.
        return (!b);
       
    }

    public bool IsHidden(bool b)
    {
        // Compares the Hidden property, not the actual renderer state.
        return (Boolean)GetProperty("Hidden").value == b;
    }

    public bool LargerThan(KObject otherObject)
    {
        // Compares areas from KUtils.SizeOfObject; 2 × 3 = 6 beats 4 × 1 = 4, even though the
        // second object is wider.
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.x*mySize.y > otherSize.x*otherSize.y;
    }

    public bool SmallerThan(KObject otherObject)
    {
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.x*mySize.y < otherSize.x*otherSize.y;
    }

    public bool TallerThan(KObject otherObject)
    {
        // Height only, the y of the measured size.
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.y > otherSize.y;
    }

    public bool ShorterThan(KObject otherObject)
    {
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.y < otherSize.y;
    }

    public bool WiderThan(KObject otherObject)
    {
        // Width only, the x of the measured size.
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.x > otherSize.x;
    }

    public bool NarrowerThan(KObject otherObject)
    {
        Vector2 mySize = KUtils.SizeOfObject(ThisObject);
        Vector2 otherSize = KUtils.SizeOfObject(otherObject);
        return mySize.x < otherSize.x;
    }

    public bool IsGroup(string groupName)
    {
        // Calls Equals on the stored value, so it needs a non-null Group.
        return GetProperty("Group").value.Equals(groupName);
    }

    public bool IsGroupOwner()
    {
        // Guards against a missing GroupOwnerID entry before reading its value.
        bool groupOwnerIDValid = false;
        if (GetProperty("GroupOwnerID") != null)
        {
            groupOwnerIDValid = (GetProperty("GroupOwnerID").value != null);
        }

        return groupOwnerIDValid;
    }
    
    public bool ExistedLongerThan(float f)
    {
        // Strict comparison in seconds since runtime last toggled.
        return objectLifetime > f;
    }

    public bool ExistedShorterThan(float f)
    {
        return objectLifetime < f;
    }
    #endregion
}
