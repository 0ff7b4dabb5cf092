/*
 * Uses reflection to check that every runtime property marked with MandatoryField has a value,
 * stopping at the first property that fails.
 */
using System.Linq;
using System.Reflection;

namespace Ixritec.BusinessLayer.Infrastructure
{
    class CheckFields
    {
        internal bool AreMandatoryFieldsFilled(object objectClass)
        {
            var passTest = true;
            var properties = objectClass.GetType().GetRuntimeProperties();
            foreach (var objProperty in properties)
            {
                var customAttributes = objProperty.GetCustomAttributes(true);
                foreach (var attr in customAttributes.Where(attr => attr is MandatoryField))
                {
                    if (objProperty.PropertyType == typeof(string))
                    {
                        // A string must be non-null and contain more than whitespace; for other
                        // types only null fails, so non-nullable value types always pass.
                        passTest = objProperty.GetValue(objectClass) != null
                                       && !string.IsNullOrWhiteSpace(objProperty.GetValue(objectClass).ToString());
                    }
                    else
                    {
                        passTest = objProperty.GetValue(objectClass) != null;
                    }
                }

                // Stops at the first failing property, so the result is false as soon as one check
                // fails.
                if (!passTest)
                {
                    break;
                }
            }

            return passTest;
        }
    }
}
