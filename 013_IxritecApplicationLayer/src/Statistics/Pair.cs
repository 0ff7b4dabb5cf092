namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Two values kept together; unlike a tuple both stay assignable, so a value held in a
    /// dictionary can be updated in place.
    /// </summary>
    internal class Pair<T1, T2>
    {
        internal Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        internal T1 Item1 { get; set; }

        internal T2 Item2 { get; set; }
    }
}
