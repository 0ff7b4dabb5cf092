/*
 * Holds the name of a field to sort by and an optional direction, which stays null when none is
 * passed to the constructor.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    internal class SortingDescription
    {
        public SortingDescription(string field, SortingDirection? direction = null)
        {
            Field = field;
            Direction = direction;
        }

        public string Field { get; private set; }

        public SortingDirection? Direction { get; private set; }
    }
}
