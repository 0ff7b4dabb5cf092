/*
 * Enumerates XML node elements; adds no members beyond plain enumeration.
 */
using System.Collections.Generic;

namespace DalleZo.Core.Interfaces.Xml
{
    public interface IXmlNodeList : IEnumerable<IXmlNodeElement>
    {
    }
}
