/*
 * Attaches a sprite image to a scene object and keeps the renderer, collider and editor properties
 * in step. BehaviorSetup builds or reuses a Sprite→Rotation child pair, then registers the
 * appearance properties, actions and conditions. Property changes arrive through PropertyUpdated,
 * which maps each one onto the renderer or a child transform. Image loads go through SetSprite,
 * which stores the asset id in SpriteUUID before handing the request to the asset manager.
 * UpdateCollider rebuilds the 2D collider whenever the image, flip, orientation or shape changes,
 * carrying the old collider's settings over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Creates a blank sprite.
/// </summary>
public class KSpriteBehavior : KBehavior
{

    /// <summary>
    /// The renderer that colour, opacity and sorting order are written to: the root's own
    /// SpriteRenderer, one found in the children, or a new one on the Rotation object.
    /// </summary>
    protected SpriteRenderer sprite;
    /// <summary>
    /// Child whose local scale holds the flip signs, so flips do not touch the root object's own
    /// scale.
    /// </summary>
    protected GameObject spriteGameObject;
    /// <summary>
    /// Grandchild whose local z angle holds Image Orientation, so rotation and flipping compose
    /// independently.
    /// </summary>
    protected GameObject rotationGameObject;
    /// <summary>
    /// Set by SetSpriteForObject and cleared again by SpriteChangeComplete.
    /// </summary>
    protected SpriteChangeCompleteDelegate spriteChangeCompleteDelegate;

    /// <summary>
    /// Copy of SpriteUUID taken after each SetSprite or SetupPlaceholder call.
    /// </summary>
    public string lastUUID { get; protected set; }

    public SpriteRenderer SpriteRend
    {
        get
        {
            return sprite;
        }
    }

    protected override void BehaviorSetup()
    {
        behaviorName = "Sprite";
        attributeMask = BehaviorAttribute.ObjectBase;
        behaviorClassName = "KSpriteBehavior";
        version = new int[]{ 2, 1, 0 };
        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");

        // With no SpriteRenderer anywhere below the object, the Sprite and Rotation children are
        // built here; otherwise the existing ones are looked up.
        if (gameObject.GetComponentInChildren<SpriteRenderer>() == null)
        {
            spriteGameObject = new GameObject("Sprite");
            spriteGameObject.transform.parent = gameObject.transform;
            spriteGameObject.transform.localPosition = Vector3.zero;
            spriteGameObject.transform.localEulerAngles = Vector3.zero;
            spriteGameObject.transform.localScale = Vector3.one;
            spriteGameObject.layer = gameObject.layer;

            rotationGameObject = new GameObject("Rotation");
            rotationGameObject.transform.parent = spriteGameObject.transform;
            rotationGameObject.transform.localPosition = Vector3.zero;
            rotationGameObject.transform.localEulerAngles = Vector3.zero;
            rotationGameObject.transform.localScale = Vector3.one;
            rotationGameObject.layer = gameObject.layer;

            KSprite rotationSprite = rotationGameObject.AddComponent<KSprite>();
            // The KSprite is given the base behavior's camera view delegate by reference.
            rotationSprite.SetCallback(ref ThisSceneObject.baseBehavior.cameraViewDelegate);

            // A renderer already on the root is used as is; only when there is none is a renderer
            // added to Rotation with the SpriteOffset material on the Foreground sorting layer.
            sprite = gameObject.GetComponent<SpriteRenderer>();
            if (sprite == null)
            {
                sprite = rotationGameObject.AddComponent<SpriteRenderer>();
                sprite.material = Resources.Load<Material>("Materials/SpriteOffset");
                sprite.sortingLayerName = "Foreground";
            }
        }
        else
        {
            sprite = gameObject.GetComponentInChildren<SpriteRenderer>();
            KSprite rotationSprite = gameObject.GetComponentInChildren<KSprite>();
            rotationSprite.SetCallback(ref ThisSceneObject.baseBehavior.cameraViewDelegate);
            // This branch relies on the children being named exactly "Sprite" and "Rotation"; Find
            // returns null otherwise and .gameObject would throw.
            spriteGameObject = transform.Find("Sprite").gameObject;
            rotationGameObject = spriteGameObject.transform.Find("Rotation").gameObject;
        }

        AddProperty("Image", new KProperty(KProperty.KPropertyGUI.Sprite, "Appearance", "lbl_dsp_image", "change"));

        // Holds the asset id of the current image; it is hidden from the inspector and written by
        // SetSprite.
        KProperty spriteUUIDProp = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "SpriteUUID", null);
        spriteUUIDProp.showInInspector = false;
        AddProperty("SpriteUUID", spriteUUIDProp);

        Dictionary<string, object> opacityParams = new Dictionary<string, object>();
        opacityParams.Add("lowerBound", 0f);
        opacityParams.Add("upperBound", 100f);
        opacityParams.Add("stepSize", 1f);
        // Opacity is a percentage from 0 to 100; PropertyUpdated divides it by 100 to get the
        // alpha.
        KProperty opacityProp = new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacityParams);
        opacityProp.border = KProperty.BorderType.Dotted;
        AddProperty("Opacity", opacityProp);

        // These are the bounds for the ChangeOpacity delta, so one step moves
        // opacity by -10 to +10 points in steps of 0.1.
        Dictionary<string, object> changeOpacityParams = new Dictionary<string, object>();
        changeOpacityParams.Add("lowerBound", -10f);
        changeOpacityParams.Add("upperBound", 10f);
        changeOpacityParams.Add("stepSize", 0.1f);
        changeOpacityParams.Add("units", "a");

        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f));
        AddAction("ChangeOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_change_opacity", 1f, changeOpacityParams));
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.white));

        // Depth is kept as text, so PropertyUpdated parses it and ignores values that are not
        // integers.
        KProperty depthIdxProp = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depthIdxProp.showInInspector = false;
        AddProperty("Depth Index", depthIdxProp);

        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));
        AddProperty("Flipped Horizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_horiz", false));
        AddAction("SetFlippedHorizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_horiz", false));
        AddProperty("Flipped Vertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_vert", false));
        AddAction("SetFlippedVertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_vert", false));
        AddCondition("OpacityLessThan", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity_ls"));
        AddCondition("OpacityGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity_gr"));
        AddCondition("IsHorizontallyFlipped", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_horiz_flip"));
        AddCondition("IsVerticallyFlipped", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_vert_flip"));
        AddProperty("Image Orientation", new KProperty(KProperty.KPropertyGUI.Angle, "Appearance", "lbl_dsp_image_orient", 0f));
        Dictionary<string, object> colliderParams = new Dictionary<string, object>();
        colliderParams.Add("listMembers", new string[] { "Box", "Circle", "Polygon" });
        // Box, Circle or Polygon, read by UpdateCollider; any other value takes the polygon path.
        AddProperty("Collider", new KProperty(KProperty.KPropertyGUI.List, "Appearance", "lbl_dsp_col", "Polygon", colliderParams));

        //here to fix an earlier saving issue from an older version of the app
        int depthIndex;
        // A Depth Index that parses as an integer is written back as an int rather than left as
        // its stored form.
        if (GetProperty("Depth Index") != null && int.TryParse(GetProperty("Depth Index").value.ToString(), out depthIndex))
        {
            SetProperty("Depth Index", depthIndex);
        }
    }

    public override void ObjectAddedToScene(Dictionary<string, object> object_def)
    {
        // Skipped during a saved-state load, so a loaded object does not request its sprite again
        // here.
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }
        
        // Re-requests the stored image without the scale-in animation but with a new collider.
        string loadedUUID = (string)GetProperty("SpriteUUID").value;
        SetSprite(loadedUUID, false, true);
    }

    public override void ObjectAddedToScene(string asset_uuid, string name)
    {
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }

        if (asset_uuid == null)
            return;

        // A freshly added asset scales in and gets a new collider.
        SetSprite(asset_uuid, true, true);

        // The new object is placed one above the highest sort order in the scene, so it is drawn
        // on top; for example, a highest of 7 stores "8".
        int bestOrderIdx = KBaseEnviromentManager.GetInstance().CurrentHighestSortOrderIndex();
        bestOrderIdx ++;
        SetProperty("Depth Index", bestOrderIdx.ToString());
    }
    
    protected virtual void SetSprite(string asset_uuid, bool scaleIn, bool recreateCollider)
    {
        // SpriteUUID is set before the request, so the asset manager and the next line both see
        // the new id.
        SetProperty("SpriteUUID", asset_uuid);
        GalnoVo.AssetsManager.I.GetSprite(this, asset_uuid, scaleIn, recreateCollider);
        lastUUID = (string)GetProperty("SpriteUUID").value;
    }

    public IEnumerator ScaleIn()
    {

        // Runs for 0.5 seconds of frame time, starting from a scale of 0.8 on every axis.
        float time = 0.5f;
        float maxtime = time;

        this.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 startScale = this.gameObject.transform.localScale;

        while (time > 0f)
        {
            time -= Time.deltaTime;
            // time/maxtime runs from 1 down to 0, so the scale goes from startScale to 1; halfway,
            // Sample(0.5) ≈ 0.086 gives 1 + (0.8 − 1) × 0.086 ≈ 0.983.
            transform.localScale = Vector3.Lerp(Vector3.one, startScale, Sample(time / maxtime));
            yield return null;
        }

        // After the scale-in, any 2D collider on the root is re-enabled.
        CallRefreshManipulator();

        yield break;
    }

    private float Sample(float factor)
    {
        // Easing curve: 1 − sin(π/2 × (1 − t)), squared. Sample(1) = 1, Sample(0) = 0 and
        // Sample(0.5) ≈ 0.2929² ≈ 0.086, so it drops steeply near 1.
        float val = Mathf.Clamp01(factor);
        val = 1.0f - Mathf.Sin(Mathf.PI / 2 * (1.0f - val));
        val = val * val;
        return val;
    }

    public void RefreshTextureAtlas(bool initialLoad)
    {
        // Reloads the current SpriteUUID; initialLoad decides whether the collider is rebuilt.
        SetSprite((string)GetProperty("SpriteUUID").value, false, initialLoad);
    }

    public void SetSpriteForObject(string asset_uuid)
    {
        spriteChangeCompleteDelegate = SpriteChangeComplete;

        SetSprite(asset_uuid, false, true);
    }

    public void SetupPlaceholder(GameObject spinner = null)
    {
        // Shows the bundled placeholder image while keeping the stored SpriteUUID, then removes
        // the spinner and fits the collider to the placeholder.
        sprite.sprite = Resources.Load<Sprite>("Placeholder/Placeholder");
        lastUUID = (string)GetProperty("SpriteUUID").value;
        HideSpinner(spinner);
        UpdateCollider();
    }

    public void HideSpinner(GameObject spinner)
    {
        // A null spinner is allowed and does nothing.
        if (spinner != null)
        {
            Destroy(spinner.gameObject);
        }
    }

    protected void SpriteChangeComplete()
    {
        spriteChangeCompleteDelegate = null;
    }

    private void CallRefreshManipulator()
    {
        if (gameObject.GetComponent<Collider2D>())
        {
            gameObject.GetComponent<Collider2D>().enabled = true;
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Changes to an inactive object are not applied to the renderer or transforms.
        if(!gameObject.activeInHierarchy)
        {
            return;
        }
        switch (propertyName)
        {

            // Colour and opacity share one case, so the alpha always comes from Opacity whichever
            // of the two changed.
            case "Color":
            case "Opacity":
                if (GetProperty("Color").value == null)
                {
                    // A missing Color is reset to white before the cast below.
                    SetProperty("Color", Color.white);
                }

                float opac = (float)GetProperty("Opacity").value;
                Color c = (Color)GetProperty("Color").value;

                // An opacity of 50 gives an alpha of 0.5, overriding any alpha in the stored
                // colour.
                c.a = (opac) / 100f;
                sprite.color = c;
                break;
            case "Depth Index":
                // Depth is clamped to 0..100; for example, "150" becomes 100, giving a
                // sortingOrder of 100 and a local z of −0.1.
                int maxLayer = 100;
                int minLayer = 0;
                int sortVal;

                if (int.TryParse(GetProperty("Depth Index").value.ToString(), out sortVal))
                {
                    sortVal = sortVal > maxLayer ? maxLayer : sortVal;
                    sortVal = sortVal < minLayer ? minLayer : sortVal;

                    //KBehaviors inherite from KSceneObjects, which cannot reliably cast into KBaseBehaviors.  You need the component version of the object directly.
                    KBaseBehavior baseBehavior = this.GetComponent<KBaseBehavior>();
                    if (((string)baseBehavior.GetProperty("Layer").value).Equals("Background"))
                    {
                        // Objects on the Background layer sit 1000 below: a depth of 5 becomes
                        // −995, so local z is 0.995, behind every foreground depth.
                        sortVal -= 1000;
                    }
                    // The z offset follows the sort value, so a higher depth sits closer to the
                    // camera as well as later in sorting order.
                    transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -0.001f * sortVal);

                    if (sprite != null)
                    {
                        sprite.sortingOrder = sortVal;
                    }
                }
                break;
            case "Flipped Horizontally":
                {
                    // Only the sign of the Sprite child's x or y scale is set, so a flip never
                    // changes the image's size.
                    Vector2 newFlip = (Vector2)spriteGameObject.transform.localScale;
                    if ((bool)GetProperty("Flipped Horizontally").value)
                    {
                        newFlip.x = -1f;
                    }
                    else
                    {
                        newFlip.x = 1f;
                    }
                    spriteGameObject.transform.localScale = newFlip;
                    // The collider is rebuilt because the polygon path depends on the flip signs.
                    UpdateCollider();
                    break;
                }
            case "Flipped Vertically":
                {
                    Vector2 newFlip = (Vector2)spriteGameObject.transform.localScale;
                    if ((bool)GetProperty("Flipped Vertically").value)
                    {
                        newFlip.y = -1f;
                    }
                    else
                    {
                        newFlip.y = 1f;
                    }
                    spriteGameObject.transform.localScale = newFlip;
                    UpdateCollider();
                    break;
                }
            case "Image Orientation":
                {
                    // The orientation is applied to the Rotation object only; the root keeps its
                    // own rotation.
                    float rotation = (float)GetProperty("Image Orientation").value;
                    Vector3 spriteRotation = rotationGameObject.transform.localEulerAngles;
                    spriteRotation.z = rotation;
                    rotationGameObject.transform.localEulerAngles = spriteRotation;

                    UpdateCollider();
                    break;
                }
            case "SpriteUUID":
                string valueSpriteUUID = (string)GetProperty("SpriteUUID").value;

                // A null or empty id is ignored, so clearing SpriteUUID keeps the current image.
                if (string.IsNullOrEmpty(valueSpriteUUID))
                {
                    //ignore the event if no value
                    break;
                }

                // Reloads the image without scale-in and without rebuilding the collider.
                SetSprite(valueSpriteUUID, false, false);
                break;
            case "Collider":
                UpdateCollider();
                break;
        }
    }

    public void UpdateCollider()
    {
        // Without a loaded sprite there are no bounds or shape to fit, so the existing collider is
        // left untouched.
        if (sprite.sprite == null)
            return;

        // If the root has no collider, a BoxCollider2D is added so the settings below have a
        // source; it is destroyed at the end like any original.
        Collider2D originalCollider = (GetComponent<Collider2D>() == null) ? gameObject.AddComponent<BoxCollider2D>() : GetComponent<Collider2D>();
        bool enabled = originalCollider.enabled;
        bool trigger = originalCollider.isTrigger;
        // Trigger, material, enabled state and offset are copied out before any collider is
        // destroyed, so they can be carried over to the new one.
        Vector2 offset = originalCollider.offset;
        PhysicsMaterial2D mat = originalCollider.sharedMaterial;
        string shape = (string)GetProperty("Collider").value;
        Collider2D ret = null;
        if (shape.Equals("Box"))
        {
            BoxCollider2D returnCollider = gameObject.AddComponent<BoxCollider2D>();

            // The box uses the sprite's unrotated bounds.
            float width = sprite.sprite.bounds.size.x;
            float height = sprite.sprite.bounds.size.y;

            returnCollider.size = new Vector2(width, height);
            ret = returnCollider;
        }
        else if (shape.Equals("Circle"))
        {
            DestroyImmediate(gameObject.GetComponent<Collider2D>());
            CircleCollider2D returnCollider = gameObject.AddComponent<CircleCollider2D>();
            // The radius is half the sprite's width; its height is not used.
            returnCollider.radius = sprite.sprite.bounds.size.x * 0.5f;
            ret = returnCollider;
        }
        else
        {
            //Polygon
            PolygonCollider2D polygonShape = rotationGameObject.AddComponent<PolygonCollider2D>();
            // The polygon added to Rotation just above is generated by Unity from the sprite on
            // that object's renderer, then copied into a new collider on the root.
            PolygonCollider2D polygonCollider = gameObject.AddComponent<PolygonCollider2D>();

            // A generated shape with more than 10 paths is cut down to its first path.
            polygonCollider.pathCount = polygonShape.pathCount > 10 ? 1 : polygonShape.pathCount;
            for (int i = 0; i < polygonCollider.pathCount; i++)
            {

                Vector2[] points = polygonShape.GetPath(i);
                Vector2 scaleFactor = new Vector2(spriteGameObject.transform.localScale.x, spriteGameObject.transform.localScale.y);
                float rot = rotationGameObject.transform.localEulerAngles.z;

                for (int j = 0; j < points.Length; j++)
                {
                    Vector3 point = points[j];
                    // Each point is turned by Rotation's z angle and then multiplied by the Sprite
                    // child's scale, so the root's collider matches the flipped, rotated image.
                    point = Quaternion.AngleAxis(rot, Vector3.forward) * point;

                    point = new Vector2(point.x * scaleFactor.x, point.y * scaleFactor.y);

                    points[j] = point;
                }
                polygonCollider.SetPath(i, points);
            }
            // The temporary collider on Rotation is removed once its paths have been copied.
            DestroyImmediate(polygonShape);
            ret = polygonCollider;
        }

        // The old collider goes and the new one takes over the settings saved from it.
        DestroyImmediate(originalCollider);
        ret.isTrigger = trigger;
        ret.sharedMaterial = mat;
        ret.enabled = enabled;
        ret.offset = offset;
    }

    public void SetImage(string spriteName)
    {
        SetProperty("Image", spriteName);
    }

    public void SetOpacity(float f)
    {
        SetProperty("Opacity", f);
    }

    public void ChangeOpacity(float f)
    {
        // The sum is clamped to Opacity's own 0..100 bounds; for example, 95 + 10 gives 100 and 5
        // − 10 gives 0.
        SetProperty("Opacity", Mathf.Clamp((float)GetProperty("Opacity").value + f, (float)GetProperty("Opacity").GetOptionalParameter("lowerBound"), (float)GetProperty("Opacity").GetOptionalParameter("upperBound")));
    }

    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }

    public void SetDepthIndex(string s)
    {
        SetProperty("Depth Index", s);
    }
    public void SetFlippedHorizontally(bool b)
    {
        SetProperty("Flipped Horizontally", b);
    }

    public void SetFlippedVertically(bool b)
    {
        SetProperty("Flipped Vertically", b);
    }

    public bool OpacityLessThan(float f)
    {
        // The comparison is strict, so an opacity equal to f fails both this condition and
        // OpacityGreaterThan.
        return (float)GetProperty("Opacity").value < f;
    }

    public bool OpacityGreaterThan(float f)
    {
        return (float)GetProperty("Opacity").value > f;
    }

    public bool IsHorizontallyFlipped(bool b)
    {
        // True when the flip state matches b, so passing false tests for not flipped.
        return (bool)GetProperty("Flipped Horizontally").value == b;
    }

    public bool IsVerticallyFlipped(bool b)
    {
        return (bool)GetProperty("Flipped Vertically").value == b;
    }

    public override HashSet<KAsset> AssetList()
    {
        // Only the sprite asset is reported; a null SpriteUUID gives an empty set.
        string assetUUID = (string)GetProperty("SpriteUUID").value;

        HashSet<KAsset> ret = new HashSet<KAsset>();

        if (assetUUID != null)
        {
            ret.Add(new KAsset(assetUUID, KAsset.AssetType.Sprite));
        }
        return ret;
    }

    /// <summary>
    /// Signature of the callback stored in spriteChangeCompleteDelegate.
    /// </summary>
    protected delegate void SpriteChangeCompleteDelegate();
}
