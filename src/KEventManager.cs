using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Holds the game's events (sentences of conditions and actions) and, while the environment runs,
/// plays them once a frame: every object ticks, each valid sentence whose conditions hold runs its
/// actions, then every object late-ticks. Nothing is played while the game is paused.
/// </summary>
public class KEventManager : MonoBehaviour
{
    private static KEventManager instance;

    private List<KEventSentence> events = new List<KEventSentence>();

    private List<KEventSentence> editOrder;

    /// <summary>
    /// Phrases that threw, reported once each.
    /// </summary>
    private readonly HashSet<KEventBlockPhrase> failed = new HashSet<KEventBlockPhrase>();

    /// <summary>
    /// The scene's event manager; one is made when the scene has none, so it is there while the scene
    /// is being built.
    /// </summary>
    public static KEventManager GetInstance()
    {
        if (!instance)
        {
            instance = FindObjectOfType<KEventManager>();
        }

        if (!instance)
        {
            instance = new GameObject("KEventManager").AddComponent<KEventManager>();
        }

        return instance;
    }

    public List<KEventSentence> Events
    {
        get { return events; }
    }

    /// <summary>
    /// Adds each saved sentence; one with a block of an unknown type is left out.
    /// </summary>
    public void DeserializeEvents(JSON[] sentences)
    {
        foreach (JSON json in sentences)
        {
            KEventSentence sentence = json == null ? null : (KEventSentence)json;
            if (sentence != null)
            {
                events.Add(sentence);
            }
        }
    }

    public void ClearEvents()
    {
        events.Clear();
        editOrder = null;
    }

    public void AddNewEventSentence(KEventSentence sentence)
    {
        events.Add(sentence);
    }

    /// <summary>
    /// Removes every sentence that uses the object, as the subject or as a parameter of a phrase.
    /// </summary>
    public void DeleteEventWithObject(KObject obj)
    {
        events.RemoveAll(sentence => Phrases(sentence).Any(phrase => Uses(phrase, obj)));
    }

    /// <summary>
    /// Removes only the phrases that use the object; the rest of their sentences stays.
    /// </summary>
    public void DeleteSentencesWithObject(KObject obj)
    {
        RemovePhrases(phrase => Uses(phrase, obj));
    }

    public void DeleteEventPhrasesWithBehavior(KObject obj, string behaviorName)
    {
        RemovePhrases(phrase => phrase.subscribedObject == obj && phrase.behaviorName == behaviorName);
    }

    public void DeleteGroupEventPhrases(string groupName)
    {
        RemovePhrases(phrase => phrase.groupName == groupName);
    }

    public void RenameGroupEventPhrases(string oldName, string newName)
    {
        foreach (KEventBlockPhrase phrase in events.SelectMany(Phrases).Where(phrase => phrase.groupName == oldName))
        {
            phrase.groupName = newName;
        }
    }

    /// <summary>
    /// Keeps the edit order aside when play starts; sentences added while playing (for clones) go
    /// after the game's own.
    /// </summary>
    public void HackEventsOrder()
    {
        editOrder = new List<KEventSentence>(events);
    }

    /// <summary>
    /// Back to the order, and the sentences, kept when play started.
    /// </summary>
    public void HackRestoreOrder()
    {
        if (editOrder != null)
        {
            events = editOrder;
            editOrder = null;
        }
    }

    /// <summary>
    /// Every key (mouse buttons included) a phrase takes as a parameter, once each.
    /// </summary>
    public List<KeyCode> EventKeys()
    {
        return events.SelectMany(Phrases)
            .Where(phrase => phrase.parameters != null)
            .SelectMany(phrase => phrase.parameters.OfType<KeyCode>())
            .Distinct()
            .ToList();
    }

    private void Update()
    {
        KBaseEnviromentManager environment = KBaseEnviromentManager.GetInstance();
        if (environment == null || !environment.IsRunning || Time.timeScale == 0f)
        {
            return;
        }

        KObject[] objects = environment.GameObjects.ToArray();
        foreach (KObject obj in objects)
        {
            if (obj != null)
            {
                obj.EventManagerTick();
            }
        }

        foreach (KEventSentence sentence in events.ToArray())
        {
            if (sentence.IsValid() && ConditionsHold(sentence))
            {
                foreach (KEventBlockPhrase action in sentence.Actions.OfType<KEventBlockPhrase>())
                {
                    Guarded(action, () => { action.Run(); return true; });
                }
            }
        }

        foreach (KObject obj in objects)
        {
            if (obj != null)
            {
                obj.EventManagerLateTick();
            }
        }
    }

    /// <summary>
    /// The conditions combined left to right by their connectors (AND where there is none); a
    /// sentence with no condition never runs.
    /// </summary>
    private bool ConditionsHold(KEventSentence sentence)
    {
        bool? result = null;
        KEventBlockLogicalOp connector = null;

        foreach (KEventBlock block in sentence.Conditions)
        {
            if (block is KEventBlockLogicalOp)
            {
                connector = (KEventBlockLogicalOp)block;
                continue;
            }

            bool value;
            if (block is KEventBlockPhrase)
            {
                KEventBlockPhrase phrase = (KEventBlockPhrase)block;
                value = Guarded(phrase, phrase.Test);
            }
            else if (block is KEventBlockBoolExp)
            {
                value = ((KEventBlockBoolExp)block).CalculateBoolExpression();
            }
            else
            {
                continue;
            }

            result = result == null ? value : (connector ?? new KEventBlockLogicalOp()).Combine(result.Value, value);
            connector = null;
        }

        return result == true;
    }

    /// <summary>
    /// Runs the phrase's work; an exception counts as false and is reported once per phrase.
    /// </summary>
    private bool Guarded(KEventBlockPhrase phrase, System.Func<bool> work)
    {
        try
        {
            return work();
        }
        catch (System.Exception e)
        {
            if (failed.Add(phrase))
            {
                Debug.LogWarning("Event phrase " + phrase.BlockText() + " failed: " + e.Message);
            }

            return false;
        }
    }

    private static IEnumerable<KEventBlockPhrase> Phrases(KEventSentence sentence)
    {
        return sentence.GetBlocks().OfType<KEventBlockPhrase>();
    }

    private static bool Uses(KEventBlockPhrase phrase, KObject obj)
    {
        return phrase.subscribedObject == obj || (phrase.parameters != null && phrase.parameters.Any(p => p is KObject && (KObject)p == obj));
    }

    private void RemovePhrases(System.Predicate<KEventBlockPhrase> match)
    {
        foreach (KEventSentence sentence in events)
        {
            foreach (KEventBlockPhrase phrase in Phrases(sentence).Where(p => match(p)).ToArray())
            {
                sentence.RemoveCondition(phrase);
                sentence.RemoveAction(phrase);
            }
        }
    }
}
