/*
 * Marks a customer info parameter with a GenInfoType string, set once at construction and then
 * read-only.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerInfoGenInfoParameter : CustomerInfoParameter
    {
        internal CustomerInfoGenInfoParameter(string macroId, CustomerInfoParameterType type, string genInfoType) : base(macroId, type)
        {
            GenInfoType = genInfoType;
        }

        public string GenInfoType { get; }
    }
}
