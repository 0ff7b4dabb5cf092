/*
 * Search field base with an IsActive flag that anyone can switch.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class SearchFieldBase
    {
        public bool IsActive { get; set; }
    }
}
