namespace Ixritec.ApplicationLayer.Gamification
{
    /// <summary>
    /// Enum of threshold calculation types
    /// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain threshold calculation strategy
    /// <br/> The arrangement of the types is meaningful for building a list of quest definitions and therefore must correspond with the similar enumeration in App
    /// </summary>
    public enum ThresholdCalculationType
    {
        /// <summary>
        /// Values follow declaration order and must match the enumeration in App. Range is 0 and
        /// therefore the default.
        /// </summary>
        Range,
        Rate
    }
}
