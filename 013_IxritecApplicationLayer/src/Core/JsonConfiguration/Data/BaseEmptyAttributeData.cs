/*
 * Base of the attribute entries. ShowEmptyValue stays true unless the JSON sets it.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class BaseEmptyAttributeData
    {
        public BaseEmptyAttributeData()
        {
            ShowEmptyValue = true;
        }
        public bool ShowEmptyValue { get; set; }
    }
}
