/*
 * Search field keyed by a name of type T, set inside the assembly.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class SearchField<T> : SearchFieldBase
    {
        public T Name { get; internal set; }
    }
}
