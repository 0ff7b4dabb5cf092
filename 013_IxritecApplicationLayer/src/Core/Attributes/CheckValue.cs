/*
 * Validates values against limits declared by attributes on the property or method they belong to,
 * and throws ArgumentException naming the member and the limit. Each CheckProperty overload is an
 * extension called from a property setter: CallerMemberName supplies the property name, reflection
 * on the owning object's runtime type finds that property, and its attributes are read again on
 * every call. For digit and decimal-place limits, decimals are also measured as text by
 * GetDigitsAndDecimalPlaces. CheckMethodParameter applies a per-parameter minimum to a method
 * argument, and GetMemberName turns a property lambda into its name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Core.Attributes
{
    internal static class CheckValue
    {
        /// <summary>
        /// Applies only the minimum and maximum limits. The int is compared against a decimal?
        /// bound, so a bound whose text failed to parse is null, the comparison is false, and that
        /// limit never fails.
        /// </summary>
        internal static void CheckProperty(this int value, object objectClass, [CallerMemberName] string name = null)
        {
            PropertyInfo propertyInfo = objectClass.GetType().GetRuntimeProperty(name);
            MinAllowedPropertyValueAttribute minAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MinAllowedPropertyValueAttribute>();
            if (minAllowedPropertyValueAttribute != null)
                if (value < minAllowedPropertyValueAttribute.MinAllowedValue)
                    throw new ArgumentException(propertyInfo.Name + " : Minimal allowed value is " + minAllowedPropertyValueAttribute.MinAllowedValue);
            MaxAllowedPropertyValueAttribute maxAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MaxAllowedPropertyValueAttribute>();
            if (maxAllowedPropertyValueAttribute != null)
                if (value > maxAllowedPropertyValueAttribute.MaxAllowedValue)
                    throw new ArgumentException(propertyInfo.Name + " : Maximal allowed value is " + maxAllowedPropertyValueAttribute.MaxAllowedValue);
        }

        internal static void CheckProperty(this decimal value, object objectClass, [CallerMemberName] string name = null)
        {
            PropertyInfo propertyInfo = objectClass.GetType().GetRuntimeProperty(name);

            // Decimal keeps its scale, so 1.50m measures 2 decimal places and 1.5m measures 1. A
            // limit of 1 rejects the first but not the second.
            GetDigitsAndDecimalPlaces(value, out var digits, out var decimalPlaces);

            MinAllowedPropertyValueAttribute minAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MinAllowedPropertyValueAttribute>();
            if (minAllowedPropertyValueAttribute != null)
                if (value < minAllowedPropertyValueAttribute.MinAllowedValue)
                    throw new ArgumentException(propertyInfo.Name + " : Minimal allowed value is " + minAllowedPropertyValueAttribute.MinAllowedValue);
            MaxAllowedPropertyValueAttribute maxAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MaxAllowedPropertyValueAttribute>();
            if (maxAllowedPropertyValueAttribute != null)
                if (value > maxAllowedPropertyValueAttribute.MaxAllowedValue)
                    throw new ArgumentException(propertyInfo.Name + " : Maximal allowed value is " + maxAllowedPropertyValueAttribute.MaxAllowedValue);
            // Checks run in the order minimum, maximum, decimal places, then digits, so the
            // exception reports only the first limit broken.
            MaxCountOfDecimalPlacesAttribute maxCountOfDecimalPlacesAttribute = propertyInfo.GetCustomAttribute<MaxCountOfDecimalPlacesAttribute>();
            if (maxCountOfDecimalPlacesAttribute != null && decimalPlaces > maxCountOfDecimalPlacesAttribute.MaxCountOfDecimalPlaces)
                throw new ArgumentException(propertyInfo.Name + " : Maximal count of decimal places is " + maxCountOfDecimalPlacesAttribute.MaxCountOfDecimalPlaces);
            MaxCountOfDigitsAttribute maxCountOfDigitsAttribute = propertyInfo.GetCustomAttribute<MaxCountOfDigitsAttribute>();
            if (maxCountOfDigitsAttribute != null && digits > maxCountOfDigitsAttribute.MaxCountOfDigits)
                throw new ArgumentException(propertyInfo.Name + " : Maximal count of digits is " + maxCountOfDigitsAttribute.MaxCountOfDigits);
        }

        internal static void CheckProperty(this decimal? value, object objectClass, [CallerMemberName] string name = null)
        {
            PropertyInfo propertyInfo = objectClass.GetType().GetRuntimeProperty(name);

            // Null is rejected only when this attribute is present and false. Without the
            // attribute a null passes, and a null value skips every check below.
            AllowNullValueAttribute AllowNullValueAttribute = propertyInfo.GetCustomAttribute<AllowNullValueAttribute>();
            if (AllowNullValueAttribute != null && !value.HasValue && !AllowNullValueAttribute.AllowNullValue)
                throw new ArgumentException(propertyInfo.Name + " : Null value is not allowed");

            if (value.HasValue)
            {
                GetDigitsAndDecimalPlaces(value.Value, out var digits, out var decimalPlaces);

                MinAllowedPropertyValueAttribute minAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MinAllowedPropertyValueAttribute>();
                if (minAllowedPropertyValueAttribute != null)
                    if (value < minAllowedPropertyValueAttribute.MinAllowedValue)
                        throw new ArgumentException(propertyInfo.Name + " : Minimal allowed value is " + minAllowedPropertyValueAttribute.MinAllowedValue);
                MaxAllowedPropertyValueAttribute maxAllowedPropertyValueAttribute = propertyInfo.GetCustomAttribute<MaxAllowedPropertyValueAttribute>();
                if (maxAllowedPropertyValueAttribute != null)
                    if (value > maxAllowedPropertyValueAttribute.MaxAllowedValue)
                        throw new ArgumentException(propertyInfo.Name + " : Maximal allowed value is " + maxAllowedPropertyValueAttribute.MaxAllowedValue);
                MaxCountOfDecimalPlacesAttribute maxCountOfDecimalPlacesAttribute = propertyInfo.GetCustomAttribute<MaxCountOfDecimalPlacesAttribute>();
                if (maxCountOfDecimalPlacesAttribute != null && decimalPlaces > maxCountOfDecimalPlacesAttribute.MaxCountOfDecimalPlaces)
                    throw new ArgumentException(propertyInfo.Name + " : Maximal count of decimal places is " + maxCountOfDecimalPlacesAttribute.MaxCountOfDecimalPlaces);
                MaxCountOfDigitsAttribute maxCountOfDigitsAttribute = propertyInfo.GetCustomAttribute<MaxCountOfDigitsAttribute>();
                if (maxCountOfDigitsAttribute != null && digits > maxCountOfDigitsAttribute.MaxCountOfDigits)
                    throw new ArgumentException(propertyInfo.Name + " : Maximal count of digits is " + maxCountOfDigitsAttribute.MaxCountOfDigits);
            }
        }

        internal static void CheckProperty(this string value, object objectClass, [CallerMemberName] string name = null)
        {
            PropertyInfo propertyInfo = objectClass.GetType().GetRuntimeProperty(name);

            // Only an upper length is enforced; a string exactly StringLength characters long
            // passes.
            StringLengthAtribute stringLengthAtribute = propertyInfo.GetCustomAttribute<StringLengthAtribute>();
            if (stringLengthAtribute != null)
                if (value.Length > stringLengthAtribute.StringLength)
                    throw new ArgumentException(propertyInfo.Name + " : Maximal length of string is " + stringLengthAtribute.StringLength);
        }
        /// <summary>
        /// methodName comes from CallerMemberName, so this must be called inside the method whose
        /// parameter is checked. The first method with that name that has a parameter named
        /// paramterName is used, so overloads are told apart only by that parameter name.
        /// </summary>
        internal static void CheckMethodParameter(this decimal value, object objectClass, string paramterName, [CallerMemberName] string methodName = null)
        {
            MethodInfo methodInfo = objectClass.GetType().GetRuntimeMethods().FirstOrDefault(x => x.Name == methodName && x.GetParameters().Any(p => p.Name == paramterName));
            MinAllowedMethodParameterValueAttribute minAllowedMethodParameterValueAttribute = methodInfo.GetCustomAttribute<MinAllowedMethodParameterValueAttribute>();
            if (minAllowedMethodParameterValueAttribute != null)
            {
                ParameterInfo parameterInfo = methodInfo.GetParameters().FirstOrDefault(x => x.Name.Equals(paramterName));
                if (parameterInfo != null)
                {
                    // Minimums are matched by parameter position. With ("0", "10") on M(a, b),
                    // checking b reads index 1 and requires b >= 10. A missing or unparsable entry
                    // yields null and skips the check.
                    var minAllowedParamterValue = minAllowedMethodParameterValueAttribute.MinAllowedValues.ElementAtOrDefault(parameterInfo.Position);
                    if (minAllowedParamterValue != null)
                        if (value < minAllowedParamterValue)
                            throw new ArgumentException(parameterInfo.Name + " : Minimal allowed value is " + minAllowedParamterValue);
                }
            }
        }

        internal static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            // The lambda body must be a member access: () => Quantity returns "Quantity". Any
            // other body makes this cast throw InvalidCastException.
            MemberExpression expressionBody = (MemberExpression)memberExpression.Body;
            return expressionBody.Member.Name;
        }

        private static void GetDigitsAndDecimalPlaces(decimal value, out int digits, out int decimalPlaces)
        {
            // ToString formats with the current culture, so the separator is looked up from that
            // same culture. For example, "123.45" with '.' gives 3 digits and 2 decimal places,
            // and "42" has no separator and gives 2 digits and 0 places.
            string decimalString = value.ToString();
            if (!decimalString.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                decimalPlaces = 0;
                digits = decimalString.Length;
            }
            else
            {
                // The string is split on the separator's characters, so a one-character separator
                // leaves index 0 as the integer part and index 1 as the fraction part.
                var splittedDecimalValues = decimalString.Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()).ToArray();
                decimalPlaces = splittedDecimalValues[1].Length;
                digits = splittedDecimalValues[0].Length;
            }
        }
    }
}
