/*
 * Holds one side of an event comparison, either a fixed number or a linked behaviour whose number
 * is read afresh on every access of Value. Each operator compares those current numbers.
 */
using System.Globalization;

/// <summary>
/// One side of a comparison in an event: a constant, or the live value of a linked behaviour (a
/// global parameter). Sides compare by their numbers.
/// </summary>
public class KEventBoolExpValue
{
    public float constant;

    public ILinkableBehavior linked;

    public float Value
    {
        // A linked behaviour wins over the constant. For example, a linked global at 3 compared by
        // < with a constant side of 5 is true until the global reaches 5.
        get { return linked != null ? linked.RawValue() : constant; }
    }

    public static bool operator ==(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        // Two null sides are equal, but a null side never equals a present one.
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return ReferenceEquals(a, b);
        }

        return a.Value == b.Value;
    }

    public static bool operator !=(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        return !(a == b);
    }

    public static bool operator >(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        // Any ordering with a null side is false, so neither a > null nor a <= null holds.
        return !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Value > b.Value;
    }

    public static bool operator <(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        return !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Value < b.Value;
    }

    public static bool operator >=(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        return !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Value >= b.Value;
    }

    public static bool operator <=(KEventBoolExpValue a, KEventBoolExpValue b)
    {
        return !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Value <= b.Value;
    }

    public override bool Equals(object obj)
    {
        return this == obj as KEventBoolExpValue;
    }

    public override int GetHashCode()
    {
        // The hash follows the current number, so sides equal by == hash alike.
        return Value.GetHashCode();
    }

    public override string ToString()
    {
        // A linked side that is not a KBehavior prints the constant instead.
        return linked is KBehavior ? ((KBehavior)linked).BehaviorName : constant.ToString(CultureInfo.InvariantCulture);
    }
}
