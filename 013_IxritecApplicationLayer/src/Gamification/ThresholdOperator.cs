namespace Ixritec.ApplicationLayer.Gamification
{
    /// <summary>
    /// Enum of threshold comparison operator types
    /// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain threshold comparison strategy
    /// <br/> The arrangement of the types is meaningful for building a list of quest definitions and therefore must correspond with the similar enumeration in App
    /// </summary>
    public enum ThresholdOperator
    {
        /// <summary>
        /// Values follow declaration order and must match the enumeration in App. Append new
        /// operators at the end only.
        /// </summary>
        Equals,
        Less,
        More,
        LessOrEquals,
        MoreOrEquals
    }
}
