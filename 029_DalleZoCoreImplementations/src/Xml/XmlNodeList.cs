/*
 * Holds a fixed list of node wrappers for enumeration. The constructor copies the incoming
 * sequence with ToList, so later changes to that sequence do not show up, and the non-generic
 * enumerator forwards to the generic one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    public class XmlNodeList : IXmlNodeList
    {
        private readonly List<IXmlNodeElement> _nodeList;

        internal XmlNodeList(IEnumerable<IXmlNodeElement> nodeList)
        {
            _nodeList = nodeList.ToList();
        }

        public IEnumerator<IXmlNodeElement> GetEnumerator()
        {
            return _nodeList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
