using HGL;

/// <summary>
/// Event block class. This is a predefined component that started as means to run effects or commands on <see cref="KObject"/> objects.
/// </summary>
public abstract class KEventBlock
{
	public abstract bool IsValid();

	public virtual string BlockText()
	{
		return null;
	}

	public KEventBlock Copy ()
	{
		// This is a shallow copy: reference fields, such as the expression values, are shared with
		// the original.
		return (KEventBlock)this.MemberwiseClone ();
	}
}

/// <summary>
/// Event block bool expression class. Used to determine <seealso cref="KEventBlock"/> if an expression is true or not.
/// </summary>
public class KEventBlockBoolExp : KEventBlock
{
    /// <summary>
    ///  Types of relational operators that can be used to compare the values of expressions.
    /// </summary>
    public enum RelationalOperation
    {
        /// <summary>
        /// Are results of expressions equal to each other?
        /// </summary>
        Equal,
        /// <summary>
        /// Are results of expressions unequal to each other?
        /// </summary>
        NotEqual,
        /// <summary>
        /// Is the result of the first expression greater than or equal to the result of the second expression?
        /// </summary>
        GreaterThanOrEqual,
        /// <summary>
        /// Is the result of the first expression less than or equal to the result of the second expression?
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// Is the result of the first expression greater than the result of the second expression?
        /// </summary>
        GreaterThan,
        /// <summary>
        /// Is the result of the first expression less than the result of the second expression?
        /// </summary>
        LessThan
    }

    public KEventBoolExpValue leftExpVal;
    public KEventBoolExpValue rightExpVal;
    public RelationalOperation relationalOperation;

    public bool CalculateBoolExpression()
    {
        switch (relationalOperation)
        {
        case RelationalOperation.Equal:
            // These use the operators defined on KEventBoolExpValue, so the meaning of the
            // comparison rests on that type.
            return (leftExpVal == rightExpVal);
        case RelationalOperation.GreaterThan:
            return (leftExpVal > rightExpVal);
        case RelationalOperation.GreaterThanOrEqual:
            return (leftExpVal >= rightExpVal);
        case RelationalOperation.LessThan:
            return (leftExpVal < rightExpVal);
        case RelationalOperation.LessThanOrEqual:
            return (leftExpVal <= rightExpVal);
        case RelationalOperation.NotEqual:
            return (leftExpVal != rightExpVal);
        default:
            // Any operation outside the enum evaluates to false.
            return false;
        }
    }

	public override string BlockText()
	{
		// The operation's enum name is printed, such as "GreaterThan", not a symbol.
		return "if "+leftExpVal.ToString()+" "+relationalOperation.ToString() +" "+rightExpVal.ToString ();
	}

	public override bool IsValid()
	{
		// Only the presence of both sides is checked, not the operation.
		return leftExpVal != null && rightExpVal != null;
	}
}
