/*
 * Keeps a numeric counter on a scene object, exposed to the event system as properties, actions
 * and conditions, with an optional floating label showing name and value. BehaviorSetup registers
 * these and picks a free numbered default name. PropertyUpdated handles renames, rewriting
 * matching event phrases and same-class objects, and turns text written to Value into a float.
 * Add, Subtract and SetValue change Value and pass text to DisplayValue, which creates or updates
 * the label. The comparisons read Value as a float and parse their argument on each call. Stopping
 * the runtime destroys the label, and starting it redisplays the stored value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KCounterBehavior : KBehavior
{
    /// <summary>
    /// Parent KBaseBehavior found during setup. Its onRescale event drives Rescale, and Rescale
    /// divides out its scale.
    /// </summary>
    private KBaseBehavior baseBehavior;

    /// <summary>
    /// Created by DisplayValue the first time a value is shown with Display Value on, then reused.
    /// After Destroy the field still holds the destroyed object, which Unity's == reports as null,
    /// so the next DisplayValue builds a fresh label.
    /// </summary>
    private GameObject displayObj;
    private TMPro.TextMeshPro lbl;

    protected override void BehaviorSetup()
    {
        attributeMask = BehaviorAttribute.MultipleAllowed;
        behaviorName = "Counter";
        behaviorClassName = "KCounterBehavior";
        version = new int[3] { 2, 0, 0 };

        AddCategoryIcon(behaviorClassName, "Behaviors/b_count.png");

        // Tries Counter1, Counter2, … until the object has no behavior of that name. If Counter1
        // already exists, the loop checks Counter1, then Counter2, and keeps Counter2.
        string localBehaviorName =behaviorName;
        int count = 1;
        do {
          localBehaviorName = behaviorName + (count++);
        } while (gameObject.GetComponent<KSceneObject>().GetBehaviorByName(localBehaviorName) != null); //REPEATED NAMES TO THE OBJECT ARE NOT ALLOWED WITHIN COUNTERS
        // behaviorName itself stays "Counter" at this point. Only the Name property's default
        // carries the numbered name, and PropertyUpdated applies it as the real name when Name is
        // updated.
        KProperty behaviorNameProperty =new KProperty(
            KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_name",
            localBehaviorName);
        behaviorNameProperty.multipleBehaviorSharedProperty = true;
        AddProperty("Name", behaviorNameProperty);


        // Starts as the text "0"; the Value branch of PropertyUpdated converts written text into a
        // float, which the comparisons and arithmetic rely on.
        AddProperty("Value", new KProperty(
            KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_value",
            "0"
        ));
        AddAction("SetValue", new KProperty(
          KProperty.KPropertyGUI.Text,
          behaviorName,
          "lbl_dsp_set_value",
          "0"
      ));

        AddProperty("Display Value", new KProperty(
            KProperty.KPropertyGUI.Bool,
            behaviorName,
            "lbl_dsp_display_value",
            false
        ));

        AddAction("SetDisplay", new KProperty(
          KProperty.KPropertyGUI.Bool,
          behaviorName,
          "lbl_dsp_set_display_value",
          false
      ));

        // The comparison conditions store no value of their own; their text argument is parsed
        // each time the condition is evaluated.
        AddCondition("LessThan", new KProperty(
            KProperty.KPropertyGUI.Text, 
            behaviorName,
            "lbl_dsp_ls",
            null));

        AddCondition("GreaterThan", new KProperty(KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_gr",
            null
            ));
        AddCondition("EqualTo", new KProperty(KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_eq",
            null
            ));
        AddCondition("NotEqualTo", new KProperty(KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_neq",
            null
            ));

        AddAction("Add", new KProperty(
           KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_add",
            null
       ));
        AddAction("Subtract", new KProperty(
            KProperty.KPropertyGUI.Text,
            behaviorName,
            "lbl_dsp_sub",
            null
        ));

        // Read only when the label is first created, so changing it later does not resize an
        // existing label.
        AddProperty("Font Size", new KProperty(KProperty.KPropertyGUI.Number,
            behaviorName,
            "lbl_dsp_font_size",
            0.75f));

        // Only a counter under a KBaseBehavior follows rescaling; without one, Rescale is never
        // subscribed.
        baseBehavior = transform.GetComponentInParent<KBaseBehavior>();
        if (baseBehavior != null)
        {
            baseBehavior.onRescale += Rescale;
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        switch (propertyName)
        {
            case "Name":
                // The rename runs only when the new text differs from the current behaviorName, so
                // rewriting the same name does nothing.
                string newName = GetProperty("Name").value as string;
                string oldName = behaviorName;
                if (!newName.Equals(oldName))
                {
                    string localNewName = newName;
                    // Numbering here starts at 2. Renaming to "Score" while another behavior is
                    // already called "Score" gives "Score2", or "Score3" if that is taken too.
                    int count =2;
                    while (gameObject.GetComponent<KSceneObject>().GetBehaviorByName(localNewName) != null)
                    {
                        localNewName = newName + (count++);
                    }
                    behaviorName = localNewName;
                    // Moves every property, condition and action into a category named after the
                    // new behavior name, so they stay grouped with it.
                    foreach (KProperty prop in Properties.Values)
                    {
                        prop.ChangeCategoryName(localNewName);
                    }
                    foreach (KProperty prop in Conditions.Values)
                    {
                        prop.ChangeCategoryName(localNewName);
                    }
                    foreach (KProperty prop in Actions.Values)
                    {
                        prop.ChangeCategoryName(localNewName);
                    }
                    // Event phrases store the behavior by name, so those pointing at this object
                    // under the old name are repointed to the new one.
                    KEventManager eventManager = KEventManager.GetInstance();
                    KSceneObject objectTarget = (KSceneObject)ThisObject;
                    if (eventManager.Events != null)
                    {
                        foreach (KEventSentence sentence in eventManager.Events)
                        {
                            foreach (KEventBlock block in sentence.GetBlocks())
                            {
                                if (block.GetType() == typeof(KEventBlockPhrase))
                                {
                                    KEventBlockPhrase behaviorPhrase = (KEventBlockPhrase)block;
                                    // A phrase is rewritten only when it targets this exact object
                                    // and both its behavior and category names equal the old name.
                                    if (behaviorPhrase.subscribedObject == objectTarget &&
                                       behaviorPhrase.behaviorName == oldName &&
                                       behaviorPhrase.categoryName == oldName)
                                    {
                                        behaviorPhrase.behaviorName = localNewName;
                                        behaviorPhrase.categoryName = localNewName;
                                    }
                                }
                            }
                        }
                    }
                    // Objects with a real Class (not null, empty or "None") share behaviors across
                    // the class. Each class member that has a behavior with the old name gets its
                    // Name set to the new text, so it is renamed through this same path.
                    if (objectTarget.Class != null && objectTarget.Class != "None" && !String.IsNullOrEmpty(objectTarget.Class))
                    {
                        List<KSceneObject> classCollection = KBaseEnviromentManager.GetInstance().GetObjectClass(objectTarget.Class);
                        if (classCollection != null)
                        {
                            foreach (KSceneObject sceneObject in KBaseEnviromentManager.GetInstance().GetObjectClass(objectTarget.Class))
                            {
                                KBehavior behavior = sceneObject.GetBehaviorByName(oldName);
                                if (behavior != null)
                                {
                                    sceneObject.GetBehaviorByName(oldName).SetProperty("Name", newName);
                                }
                            }
                        }
                    }
                }
                break;
            case "Value":
                // Text that parses becomes a float; text that does not parse counts as 0. The
                // comparisons and arithmetic below cast Value straight to float.
                if (GetProperty("Value").value.GetType() == typeof(string))
                {
                    float parseResult;
                    string str = (string)GetProperty("Value").value;
                    if (Single.TryParse(str, out parseResult))
                    {
                        SetProperty("Value", parseResult);
                    }
                    else
                    {
                        SetProperty("Value", 0f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Removes the label when the component is disabled, unsubscribing from rescale at the same
    /// time.
    /// </summary>
    void OnDisable()
    {
        if (displayObj != null)
        {
            baseBehavior.onRescale -= Rescale;
            Destroy(displayObj);
        }
    }

    /// <summary>
    /// On stop the label is destroyed. On start the stored Value is fed back through SetValue so
    /// the label reappears with the current number.
    /// </summary>
    protected override void RuntimeToggledLogic()
    {
        if (!behaviorRunning)
        {
            if (displayObj != null)
            {
                Destroy(displayObj);
            }
        }
        else
        {
            // Value is normally a float by now, so its ToString output, for example "3.5", parses
            // back to the same number.
            SetValue(GetProperty("Value").value.ToString());
        }
    }
    /// <summary>
    /// Does nothing while Display Value is false. Otherwise it updates the existing label's text in
    /// the form name:value, or builds a new label from the Label prefab as a child of this object.
    /// </summary>
    private void DisplayValue(string val)
    {
        if ((bool)GetProperty("Display Value").value)
        {
            if (displayObj != null)
            {
                lbl.text = string.Format("{0}:{1}", behaviorName, val);
            }
            else
            {
                displayObj = Instantiate(Resources.Load("Editor Prefabs/Label")) as GameObject;
                displayObj.layer = KConstants.SceneDefaultLayer;
                displayObj.transform.SetParent(gameObject.transform);
                float fontSize;
                // TryParse leaves fontSize at 0 when the property text does not parse.
                Single.TryParse(GetProperty("Font Size").value.ToString(), out fontSize);

                lbl = displayObj.GetComponent<TMPro.TextMeshPro>();
                lbl.fontSize = fontSize;
                lbl.text = string.Format("{0}:{1}", behaviorName, val);
            }

            // Every call re-applies the inverse scale, sets the label 0.4 units above the object's
            // origin in local space, and clears its world rotation.
            Rescale();
            displayObj.transform.localPosition = new Vector3(0, 0.4f, 0);
            displayObj.transform.eulerAngles = new Vector3(0, 0, 0);

            // Each call starts another keep-upright loop for the current label.
            StartCoroutine(OrientateDisplay(displayObj));
        }
    }
    /// <summary>
    /// Cancels the parent's scale on x and y. A parent scaled (2, 0.5) gives the label (0.5, 2), so
    /// the text keeps its size.
    /// </summary>
    private void Rescale()
    {
        if (lbl != null)
        {
            lbl.transform.localScale = new Vector3(1 / baseBehavior.transform.localScale.x, 1 / baseBehavior.transform.localScale.y, 1);
        }
    }

    /// <summary>
    /// Resets the label's world rotation every frame so it stays upright while the object turns.
    /// The loop ends once the label is destroyed, because Unity's == treats a destroyed object as
    /// null.
    /// </summary>
    private IEnumerator OrientateDisplay(GameObject displayObj)
    {
        while (displayObj != null)
        {
            displayObj.transform.eulerAngles = new Vector3(0, 0, 0);

            yield return null;
        }
    }

    private IEnumerator RemoveDisplay(GameObject displayObj)
    {
        yield return new WaitForSeconds(0.5f);
    }
    /// <summary>
    /// Argument text that does not parse makes this return false rather than comparing.
    /// </summary>
    public bool LessThan(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;

        if (Single.TryParse(rightValueStr, out parseResult))
        {
            return val < parseResult;
        }
        return false;
    }
    public bool GreaterThan(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            return val > parseResult;
        }
        return false;
    }
    public bool EqualTo(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            // Exact float equality, so the stored value must match the parsed number bit for bit.
            return val == parseResult;
        }
        return false;
    }
    public bool NotEqualTo(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            // Unparsable text returns false here too, so NotEqualTo is not simply the opposite of
            // EqualTo.
            return val != parseResult;
        }
        return false;
    }
    /// <summary>
    /// Parses the argument and adds it to the float Value, then passes the sum to DisplayValue.
    /// Value 2 with argument "3.5" stores and shows 5.5.
    /// </summary>
    public void Add(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;
        float result = 0;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            result = val + parseResult;
            SetProperty("Value", result);
        }
        DisplayValue(result.ToString());
    }
    public void Subtract(string rightValueStr)
    {
        float parseResult;
        float val = (float)GetProperty("Value").value;
        float result = 0;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            result = val - parseResult;
            SetProperty("Value", result);
        }
        DisplayValue(result.ToString());
    }
    /// <summary>
    /// Value changes only when the text parses, but the label is given the raw text either way.
    /// </summary>
    public void SetValue(string rightValueStr)
    {
        float parseResult;
        if (Single.TryParse(rightValueStr, out parseResult))
        {
            SetProperty("Value", parseResult);
        }
        DisplayValue(rightValueStr);
    }
    /// <summary>
    /// Takes effect on the next DisplayValue call, since that method is the only reader of this
    /// property.
    /// </summary>
    public void SetDisplay(bool val)
    {
        SetProperty("Display Value", val);
    }
}
