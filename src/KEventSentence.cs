/*
 * Holds one named event rule as two ordered lists of blocks, conditions and actions, and converts
 * it to and from a JSON object with name, Conditions and Actions fields. Copy makes a deep copy by
 * copying each block, and IsValid checks every block in both lists.
 */
using System.Collections.Generic;
using System.Linq;
using WyrmTale;

public class KEventSentence
{
    public string name;

    List<KEventBlock> conditions;

    List<KEventBlock> actions;

    public KEventSentence()
    {
        conditions = new List<KEventBlock>();
        actions = new List<KEventBlock>();
    }

    /// <summary>
    /// Returns the live list, so callers can change the sentence through it.
    /// </summary>
    public List<KEventBlock> Conditions
    {
        get
        {
            return conditions;
        }
    }


    public List<KEventBlock> Actions
    {
        get
        {
            return actions;
        }
    }

    public void AddCondition(KEventBlock e)
    {
        conditions.Add(e);
    }

    public void AddAction(KEventBlock e)
    {
        actions.Add(e);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and does nothing if the block is absent.
    /// </summary>
    public void RemoveCondition(KEventBlock e)
    {
        conditions.Remove(e);
    }

    public void RemoveAction(KEventBlock e)
    {
        actions.Remove(e);
    }

    /// <summary>
    /// Builds a new list with all conditions first and then all actions, so changing it does not
    /// change the sentence.
    /// </summary>
    public List<KEventBlock> GetBlocks()
    {
        List<KEventBlock> result = new List<KEventBlock>(conditions);
        result.AddRange(actions);
        return result;
    }

    /// <summary>
    /// MemberwiseClone carries over name. The lists are then replaced so that the copy shares no
    /// list or block with the original.
    /// </summary>
    public KEventSentence Copy()
    {
        KEventSentence copy = (KEventSentence)this.MemberwiseClone();
        copy.conditions = new List<KEventBlock>();
        copy.actions = new List<KEventBlock>();

        foreach (KEventBlock e in conditions)
        {
            copy.AddCondition(e.Copy());
        }

        foreach (KEventBlock a in actions)
        {
            copy.AddAction(a.Copy());
        }

        return copy;
    }

    /// <summary>
    /// Matches on the exact runtime type, so a subclass of either block type counts as unknown. Any
    /// unknown block in either list makes the whole conversion yield null rather than a partial
    /// JSON.
    /// </summary>
    public static implicit operator JSON(KEventSentence value)
    {
        List<JSON> c = new List<JSON>();

        foreach (KEventBlock current in value.Conditions)
        {
            JSON e;

            if (current.GetType() == typeof(KEventBlockPhrase))
            {
                e = (KEventBlockPhrase)current;
            }
            else if (current.GetType() == typeof(KEventBlockLogicalOp))
            {
                e = (KEventBlockLogicalOp)current;
            }
            else
            {
                return null;
            }

            if (e != null)
            {
                c.Add(e);
            }
        }

        List<JSON> a = new List<JSON>();

        foreach (KEventBlock current in value.Actions)
        {
            JSON e;

            if (current.GetType() == typeof(KEventBlockPhrase))
            {
                e = (KEventBlockPhrase)current;
            }
            else if (current.GetType() == typeof(KEventBlockLogicalOp))
            {
                e = (KEventBlockLogicalOp)current;
            }
            else
            {
                return null;
            }

            if (e != null)
            {
                a.Add(e);
            }
        }

        return new JSON
        {
            ["name"] = value.name,
            ["Conditions"] = c.ToArray(),
            ["Actions"] = a.ToArray()
        };
    }

    /// <summary>
    /// Null entries in either array are skipped. Conditions accept Type ActionBlock or LogicBlock,
    /// but actions accept only ActionBlock. Any other Type, such as a LogicBlock inside Actions,
    /// makes the whole result null.
    /// </summary>
    public static explicit operator KEventSentence(JSON value)
    {
        KEventSentence result = new KEventSentence();

        JSON[] conditionsJson = value.ToArray<JSON>("Conditions");

        foreach (JSON conditionJson in conditionsJson)
        {
            if(conditionJson == null)
            {
                continue;
            }

            KEventBlock c;
            if (conditionJson.ToString("Type") == "ActionBlock")
            {
                c = (KEventBlockPhrase)conditionJson;
            }
            else if (conditionJson.ToString("Type") == "LogicBlock")
            {
                c = (KEventBlockLogicalOp)conditionJson;
            }
            else
            {
                return null;
            }
            result.AddCondition(c);
        }

        JSON[] actionsJson = value.ToArray<JSON>("Actions");

        foreach (JSON actionJson in actionsJson)
        {
            if (actionJson == null)
            {
                continue;
            }

            KEventBlock c;
            if (actionJson.ToString("Type") == "ActionBlock")
            {
                c = (KEventBlockPhrase)actionJson;
            }
            else
            {
                return null;
            }
            result.AddAction(c);
        }

        result.name = value.ToString("name");

        return result;
    }

    /// <summary>
    /// Returns true for a sentence with no blocks, and stops at the first block whose own IsValid
    /// fails.
    /// </summary>
    public bool IsValid()
    {
        List<KEventBlock> blocks = GetBlocks();

        foreach (KEventBlock current in blocks)
        {
            if (!current.IsValid())
            {
                return false;
            }
        }
        return true;
    }
}
