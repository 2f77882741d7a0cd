using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using GalnoVo;
using System.Collections.Generic;

//button behavior
public class KButtonBehavior : KBehavior, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// The canvas, sprite and label objects are reused by name when present, so a button loaded
    /// with its children keeps them instead of getting duplicates.
    /// </summary>
    GameObject canvasObj, spriteObj, labelObj;

    Image sprite;
    TextMeshPro label;
    Button button;
    AudioClip sound;

    Vector3 onUpScale;

    /// <summary>
    /// The amount to scale the button by when it is pressed
    /// </summary>
    public Vector3 onDownScale = new Vector3(0.9f, 0.9f, 0.9f);

    /// <summary>
    /// The amount of time to take while moving between scale values when button is pressed or released
    /// </summary>
    public float tweenDuration = 0.1f;

    /// <summary>
    /// Should this button have to wait until the object is released to return to its starting scale?
    /// </summary>
    public bool canButtonBeHeldDown = true;

    [SerializeField]
    bool useOnReleaseInsteadOfOnUp = false;

    public bool UseOnReleaseInsteadOfOnUp {
        get {
            return useOnReleaseInsteadOfOnUp;
        }
    }

    bool internalTweenInProgress = false;
    float tweenTimeElapsed;
    Vector3 tweenTargetScale = Vector3.one;
    Vector3 tweenStartingScale = Vector3.one;

    protected override void BehaviorSetup() {
        behaviorName = "Button";
        attributeMask = BehaviorAttribute.ObjectBase;
        behaviorClassName = "KButtonBehavior";
        version = new int[] { 2, 0, 0};

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon(behaviorName, "GUIElements/B_UIbutton.png");
        AddCategoryIcon("Position", "Behaviors/Position.png");

        //to setup the UI in scene, button can check children. Move it after creation. 
        if (GetComponentInChildren<Canvas>() == null) {
            canvasObj = new GameObject();
            canvasObj.name = "ButtonCanvas";
            canvasObj.transform.parent = this.transform;
            canvasObj.transform.localPosition = Vector3.zero;
            canvasObj.transform.localRotation = Quaternion.identity;
            // A half-scale canvas combined with the sprite's 0.01 scale means one Size unit covers
            // 0.005 world units, so the default 200 x 50 button spans 1 x 0.25.
            canvasObj.transform.localScale = Vector3.one * 0.5f;
            canvasObj.layer = LayerMask.NameToLayer("Default");
            var canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.gameObject.AddComponent<AutoWorldCanvasSetter>();
            //set the canvas size
            canvasObj.GetComponent<RectTransform>().sizeDelta = Vector3.one;


        } else {
            canvasObj = GetComponentInChildren<Canvas>().gameObject;   
        }
        if (canvasObj.transform.Find("Sprite") == null) {
            spriteObj = new GameObject();
            spriteObj.name = "Sprite";
            spriteObj.transform.parent = canvasObj.transform;
            spriteObj.transform.localPosition = new Vector3(0, 0, 0);
            spriteObj.transform.localRotation = Quaternion.identity;
            spriteObj.transform.localScale = Vector3.one;
            spriteObj.layer = LayerMask.NameToLayer("Default");
        } else {
            spriteObj = canvasObj.transform.Find("Sprite").gameObject;   
        }
        if (spriteObj.transform.Find("Label") == null) {
            labelObj = new GameObject();
            labelObj.name = "Label";
            labelObj.transform.parent = spriteObj.transform;
            labelObj.transform.localPosition = new Vector3(0, 0, 0.1f);
            labelObj.transform.localRotation = Quaternion.identity;
            // The label sits under a sprite scaled by 0.01, so a factor of 100 brings its text
            // back to the canvas's scale; 0.1 on z puts it just behind the sprite plane.
            labelObj.transform.localScale = Vector3.one * 100;
            labelObj.layer = LayerMask.NameToLayer("Default");
        } else {
            labelObj = spriteObj.transform.Find("Label").gameObject;
        }

        AddProperty("Button Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_button_color", Color.white));
        AddProperty("Text", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text", "New Button"));
        AddProperty("Text Color", new KProperty(KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_text_color", Color.black));
        AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_font_size", 20));
        AddAction("SetFontSize", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_font_size", 20));

        Dictionary<string, object> soundParameters = new Dictionary<string, object>();
        soundParameters.Add("listMembers", AudioManager.I.SoundNames);

        AddProperty("Touch Sound", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_touch_sound", "None", soundParameters));

        AddProperty("Size", new KProperty(KProperty.KPropertyGUI.Vector3, behaviorName, "lbl_dsp_size", new Vector3(200, 50, 0)));
        // Depth Index is hidden in the inspector and is changed through the SetDepthIndex action
        // instead.
        KProperty prop = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50);
        prop.showInInspector = false;
        AddProperty("Depth Index", prop);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50));

        // The sprite is built before the label because the label's RectTransform is stretched
        // across its parent, the sprite.
        CreateSpriteComponent();
        CreateLabelComponent();

        //ensure all children of the button are on the same layer as the button
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true)) {
            t.gameObject.layer = gameObject.layer;
        }
    }

    private void CreateLabelComponent() {
        if (labelObj.GetComponent<TextMeshPro>() == null) {
            label = labelObj.AddComponent<TextMeshPro>();
            label.font = FontManager.I.newfonts[0];
            label.text = "New Button";
            label.alignment = TextAlignmentOptions.Center;
        } else {
            label = labelObj.GetComponent<TextMeshPro>();
        }

        label.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
        label.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
        label.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        label.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
    }

    private void CreateSpriteComponent() {
        if (spriteObj.GetComponent<Image>() == null) {
            sprite = spriteObj.AddComponent<Image>();
        } else {
            sprite = spriteObj.GetComponent<Image>();
        }
        // Sliced keeps the default button image's borders fixed when Size stretches it.
        sprite.type = Image.Type.Sliced;
        sprite.sprite = FontManager.I.defaultButton;
        spriteObj.GetComponent<RectTransform>().localScale = new Vector2(0.01f, 0.01f);
    }

    protected override void RuntimeToggledLogic() {
        if (behaviorRunning) {
            // Both scales are taken from the current scale when the behaviour starts running, so
            // the pressed scale is always 90 percent of the resting scale and any onDownScale set
            // in the inspector is replaced.
            onUpScale = this.transform.localScale;
            onDownScale = this.transform.localScale * 0.9f;
        }
    }

    public override void PropertyUpdated(string propertyName) {
        //edge case where the object could be in the indexer but not showing then the property is updated
        if (!gameObject.activeInHierarchy) {
            return;
        }

        switch (propertyName) {
            case "Text":
                string text = (string)GetProperty("Text").value;
                // Trailing '|' characters are removed so they never reach the label.
                text = text.TrimEnd('|');
                label.text = text;
                break;
            case "Button Color":
                Color buttonColor = (Color)GetProperty("Button Color").value;
                sprite.color = buttonColor;
                break;
            case "Text Color":
                Color colorText = (Color)GetProperty("Text Color").value;
                label.color = colorText;
                break;
            case "Font":
                label.font = FontManager.I.newfonts[0];
                break;
            case "Font Size":
                float sizeFont;
                if (float.TryParse(this.GetProperty("Font Size").value.ToString(), out sizeFont)) {
                    // Editor font sizes are ten times TextMeshPro's, so a Font Size of 20 gives a
                    // fontSize of 2; text that fails to parse leaves the size as it was.
                    label.fontSize = sizeFont / 10;
                }

                // The collider is resized a frame later, once the layout has settled.
                StartCoroutine(UpdateBounds());
                break;
            case "Touch Sound":
                string soundName = (string)this.GetProperty("Touch Sound").value;
                if (soundName == "None") {
                    this.sound = null;
                } else {
                    this.sound = AudioManager.I.GetSoundByName(soundName);
                }
                break;

            case "Size":
                Vector3 size = (Vector3)GetProperty("Size").value;
                sprite.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y);
                BoxCollider2D bc = this.gameObject.GetComponentInChildren<BoxCollider2D>();
                // Only the first BoxCollider2D in the object or its children is used; like
                // UpdateBounds, the 0.01 sprite and 0.5 canvas scales turn the Size into world units.
                if (bc != null)
                    bc.size = new Vector2(size.x, size.y) * 0.01f * 0.5f;


                break;

            case "Depth Index":
                int sort;

                //at least for UI, setting the sorting order of the canvas should be sufficient to adjust the hierarchy order of these elements
                if (int.TryParse(this.GetProperty("Depth Index").value.ToString(), out sort)) {

                    // The value is clamped to 0 through 100 and lowered by 1000 for the Background
                    // layer, so a background button always draws behind every other button.
                    sort = (sort > 100) ? 100 : sort;
                    sort = (sort < 0) ? 0 : sort;

                    var baseBehavior = GetComponent<KBaseBehavior>();

                    if (baseBehavior.GetProperty("Layer") != null) {
                        var layer = (string)baseBehavior.GetProperty("Layer").value;

                        if (layer.Equals("Background")) {
                            sort -= 1000;
                        }
                    }

                    canvasObj.GetComponent<Canvas>().sortingOrder = sort;
                    // The label is set one above the canvas so its text draws over the sprite.
                    label.sortingOrder = sort + 1;
                }

                break;
        }

    }

    IEnumerator<WaitForEndOfFrame> UpdateBounds() {
        yield return new WaitForEndOfFrame();
        BoxCollider2D bc = this.gameObject.GetComponent<BoxCollider2D>();

        if (bc != null) {
            // The 0.01 sprite scale and 0.5 canvas scale turn the pixel Size into world units, for
            // example 200 x 50 gives a 1 x 0.25 collider.
            bc.size = spriteObj.GetComponent<RectTransform>().sizeDelta * 0.01f * 0.5f;
            bc.offset = Vector2.zero;
        }
    }

    void ButtonDown() {
        //check if we should actually tween the object or not
        if (tweenDuration <= 0) {
            transform.localScale = onDownScale;
        } else {
            // A press always starts again from the resting scale, even while a release tween is
            // still under way.
            transform.localScale = onUpScale;
            tweenTargetScale = onDownScale;

            // Start tweening the scale towards the target
            tweenStartingScale = transform.localScale;
            // Only one tween coroutine runs at once; a running one picks up the new start and
            // target, but its elapsed time is not reset.
            if (!internalTweenInProgress) {
                StartCoroutine(ScaleTween());
                internalTweenInProgress = true;
            }
        }
    }

    void ButtonUp() {
        //check if we should actually tween the object or not
        if (tweenDuration <= 0) {
            transform.localScale = onUpScale;
        } else {
            tweenTargetScale = onUpScale;

            // Start tweening the scale towards the target
            tweenStartingScale = transform.localScale;
            if (!internalTweenInProgress) {
                StartCoroutine(ScaleTween());
                internalTweenInProgress = true;
            }
        }
    }

    private System.Collections.IEnumerator ScaleTween() {
        tweenTimeElapsed = 0;

        // The lerp fraction is elapsed time over duration, so with 0.1 seconds at 60 frames per
        // second the scale arrives in about six steps, and the last line sets it exactly.
        while (tweenTimeElapsed<tweenDuration) {
            transform.localScale = Vector3.Lerp(tweenStartingScale,tweenTargetScale,tweenTimeElapsed/tweenDuration);
            yield return null;
            tweenTimeElapsed += Time.deltaTime;
        }
        transform.localScale = tweenTargetScale;

        internalTweenInProgress = false;

        // Without hold-down the button springs back as soon as the press tween finishes, whether
        // or not the pointer has been released; the spring-back tween itself ends there.
        if (!canButtonBeHeldDown && tweenTargetScale != onUpScale) {
            //check if we should actually tween the object or not
            if (tweenDuration <= 0) {
                transform.localScale = onUpScale;
            } else {
                tweenTargetScale = onUpScale;

                // Start tweening the scale towards the target
                tweenStartingScale = transform.localScale;
                StartCoroutine(ScaleTween());
                internalTweenInProgress = true;
            }
        }
    }

    void PlaySound(AudioClip clip){
        AudioManager.I.Play(clip);
    }

    public void SetDepthIndex(string s){
        SetProperty("Depth Index", s);
    }

    public void SetFontSize(float fs)
    {
        SetProperty("Font Size", fs);
    }

    #region Touch Functions
    /// <summary>
    /// Our ondown/onup interfaces are active only while the button is inside the bounds
    /// If we want to get button off of happening when the user drags off of it, we have to
    /// use the screen-wide ondown/onup interfaces (which will activate the behavior when called)
    /// </summary>

    public void OnPointerDown(PointerEventData eventData) {
        // Presses are ignored unless the behaviour is running, so touching the button while
        // editing neither scales it nor plays a sound.
        if (behaviorRunning) {
            ButtonDown();
            // With Touch Sound set to None the clip is null and is still passed to the audio
            // manager.
            PlaySound(sound);
        }
    }
    public void OnPointerUp(PointerEventData eventData) {
        if (behaviorRunning) {
            ButtonUp();
        } 
    }
    #endregion
}
