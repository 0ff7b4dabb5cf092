using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Base of a closed set of named instances; each closed type T keeps its own list.
    /// </summary>
    internal abstract class NamedInstance<T>
    {
        protected static readonly List<T> PossibleInstances = new List<T>();

        protected NamedInstance(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }
}
