/*
 * Holds a macro id and a parameter type, both fixed at construction and then read-only.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerInfoParameter
    {
        internal CustomerInfoParameter(string macroId, CustomerInfoParameterType type)
        {
            MacroId = macroId;
            Type = type;
        }

        public string MacroId { get; }

        public CustomerInfoParameterType Type { get; }
    }
}
