/*
 * Event argument types for add, remove and move notifications from a generic collection, each
 * carrying the affected item and its position. The constructors are internal, so only this
 * assembly creates them. The private setters fix the values at construction.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Carries an added item and the index it now occupies.
    /// </summary>
    public class CollectionItemAddEventArgs<T> where T : class
    {

        internal CollectionItemAddEventArgs(T item, int newIndex)
        {
            this.Item = item;
            this.NewIndex = newIndex;
        }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public T Item { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public int NewIndex { get; private set; }
    }

    /// <summary>
    /// Carries a removed item and the index it had before it was removed.
    /// </summary>
    public class CollectionItemRemoveEventArgs<T> where T : class
    {

        internal CollectionItemRemoveEventArgs(T item, int oldIndex)
        {
            this.Item = item;
            this.OldIndex = oldIndex;
        }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public T Item { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public int OldIndex { get; private set; }
    }

    /// <summary>
    /// Carries a moved item with its index both after and before the move. For example, an item
    /// shifted from slot 4 to slot 1 gives OldIndex 4 and NewIndex 1.
    /// </summary>
    public class CollectionItemMoveEventArgs<T> where T : class
    {

        internal CollectionItemMoveEventArgs(T item, int newIndex, int oldIndex)
        {
            this.Item = item;
            this.NewIndex = newIndex;
            this.OldIndex = oldIndex;
        }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public T Item { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public int NewIndex { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Read-only field with possible replacements is exactly what the general guidelines call for.")]
        public int OldIndex { get; private set; }
    }
}
