/*
 * Builds an object of a given type from one data record by copying each column into the public,
 * settable property whose name matches the column name exactly. Transform walks the record's
 * columns in order, resolves each name through a per-type property cache that is filled on the
 * first lookup for that type, and assigns the raw value, turning database nulls into null. Columns
 * without a matching property are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

namespace Ixritec.Sync.CommonImplementations.Database
{
    public class AutoTransformer : IAutoTransformer
    {
        /// <summary>
        /// Keyed by target type, then by property name with ordinal, case-sensitive matching;
        /// entries are added once and never removed.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, PropertyInfo>> propertiesCache =
            new Dictionary<Type, Dictionary<string, PropertyInfo>> ();

        public AutoTransformer ()
        {
        }

        public T Transform <T> (IDataRecord dataRecord)
            where T : new ()
        {
            T instance = new T ();
            for (int fieldName = 0; fieldName < dataRecord.FieldCount; fieldName++)
            {
                PropertyInfo property = GetPropertyForIndex <T> (fieldName, dataRecord);
                SetPropertyInInstance (property, instance, dataRecord, fieldName);
            }

            return instance;
        }

        private PropertyInfo GetPropertyForIndex <T> (int fieldIndex, IDataRecord dataRecord)
            where T : new ()
        {
            string fieldName = dataRecord.GetName (fieldIndex);
            return GetPropertyFor <T> (fieldName);
        }

        private PropertyInfo GetPropertyFor <T> (string propertyName)
        {
            PropertyInfo result = null;
            Type type = typeof (T);
            if (IsThisFirstTimeGettingPropertyForTheType (type))
            {
                AddPropertiesForTheTypeToCache (type);
            }

            if (IsTherePropertyForType (propertyName, type))
            {
                result = GetProperty (propertyName, type);
            }

            return result;
        }

        private bool IsThisFirstTimeGettingPropertyForTheType (Type typeWithProperty)
        {
            return ! propertiesCache.ContainsKey (typeWithProperty);
        }

        private void AddPropertiesForTheTypeToCache (Type typeWithProperty)
        {
            // Read-only properties and properties with a non-public setter are left out, and
            // ToDictionary throws if two kept properties share a name.
            propertiesCache.Add (typeWithProperty,
                                 typeWithProperty.GetProperties ()
                                                 .Where (x => x.GetSetMethod (nonPublic: false) != null)
                                                 .ToDictionary (x => x.Name, x => x));
        }

        private bool IsTherePropertyForType (string propertyName, Type typeWithProperty)
        {
            return propertiesCache [typeWithProperty].ContainsKey (propertyName);
        }

        private PropertyInfo GetProperty (string propertyName, Type typeWithProperty)
        {
            return propertiesCache [typeWithProperty] [propertyName];
        }

        private static
            void SetPropertyInInstance <T> (PropertyInfo property,
                                            T instance, IDataRecord dataRecord,
                                            int fieldIndex)
            where T : new ()
        {
            // A null here means no settable property matched the column name.
            if (property != null)
            {
                object value = dataRecord [fieldIndex];
                // The value is not converted, so its runtime type must be assignable to the
                // property type; for example, an Int64 column read into an int property makes
                // SetValue throw.
                property.SetValue (instance, value == DBNull.Value ? null : value, null);
            }
        }
    }
}
