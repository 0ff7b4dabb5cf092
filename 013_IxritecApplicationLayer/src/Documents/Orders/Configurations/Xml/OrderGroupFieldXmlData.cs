/*
 * Named group of configured fields, which OrderConfiguration maps to a FieldGroup or drops when
 * none of its fields are usable.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
  internal class OrderGroupFieldXmlData
  {
    internal OrderGroupFieldXmlData(string groupName, IEnumerable<OrderFieldXmlData> fields)
    {
      GroupName = groupName;
      Fields = fields;
    }

    internal string GroupName { get; private set; }

    internal IEnumerable<OrderFieldXmlData> Fields { get; private set; }
  }
}
