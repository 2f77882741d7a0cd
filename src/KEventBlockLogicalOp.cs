using System;
using WyrmTale;

/// <summary>
/// The connector between two conditions of an event, saved as <c>{ "Type": "LogicBlock", "Operator":
/// "AND" | "OR" }</c>. Conditions with no connector between them are joined by AND.
/// </summary>
public class KEventBlockLogicalOp : KEventBlock
{
    public enum LogicalOperator
    {
        And,
        Or
    }

    public LogicalOperator logicalOperator;

    /// <summary>
    /// The left-hand result joined with the right-hand one.
    /// </summary>
    public bool Combine(bool left, bool right)
    {
        return logicalOperator == LogicalOperator.Or ? left || right : left && right;
    }

    public override bool IsValid()
    {
        return true;
    }

    public override string BlockText()
    {
        return logicalOperator.ToString().ToUpperInvariant();
    }

    public static implicit operator JSON(KEventBlockLogicalOp op)
    {
        return new JSON
        {
            ["Type"] = "LogicBlock",
            ["Operator"] = op.BlockText()
        };
    }

    /// <summary>
    /// The operator is read by name, in any case; an unknown one is AND.
    /// </summary>
    public static explicit operator KEventBlockLogicalOp(JSON json)
    {
        LogicalOperator op;
        if (!Enum.TryParse(json.ToString("Operator"), true, out op))
        {
            op = LogicalOperator.And;
        }

        return new KEventBlockLogicalOp { logicalOperator = op };
    }
}
