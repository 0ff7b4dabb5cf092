namespace Ixritec.ApplicationLayer.Gamification
{
    /// <summary>
    /// Enum of threshold value types
    /// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain threshold processing strategy
    /// <br/> The arrangement of the types is meaningful for building a list of quest definitions and therefore must correspond with the similar enumeration in App
    /// </summary>
    public enum ThresholdType
    {
        /// <summary>
        /// Values follow declaration order and must match the enumeration in App. Static is 0 and
        /// therefore the default.
        /// </summary>
        Static,
        Decimal,
        Integer,
        Percent,
        Logical
    }
}
