/*
 * Multipart request body made of an ordered list of NetworkClientContent parts plus a settable
 * Boundary string. Parts are appended with Add and enumerated in insertion order. Because the
 * class has Add and is enumerable, it supports collection initializer syntax.
 */
using System.Collections;
using System.Collections.Generic;

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class NetworkClientMultipartContent : IEnumerable<NetworkClientContent>
    {
        readonly List<NetworkClientContent> _networkClientContents;

        public NetworkClientMultipartContent()
        {
            _networkClientContents = new List<NetworkClientContent>();
        }

        public string Boundary { get; set; }

        /// <summary>
        /// Count is an instance method, so it takes precedence over the LINQ Count() extension and
        /// returns the list count directly.
        /// </summary>
        public int Count()
        {
            return _networkClientContents.Count;
        }

        public void Add(NetworkClientContent networkClientContent)
        {
            _networkClientContents.Add(networkClientContent);
        }

        public IEnumerator<NetworkClientContent> GetEnumerator()
        {
            return _networkClientContents.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
