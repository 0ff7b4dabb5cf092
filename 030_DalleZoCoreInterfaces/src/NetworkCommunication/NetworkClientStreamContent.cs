/*
 * Request content wrapping a Stream that is set once at construction; the stream itself is not
 * read here.
 */
#region REFERENCES

using System.IO;

#endregion

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class NetworkClientStreamContent:NetworkClientContent
    {
        public NetworkClientStreamContent(Stream stream)
        {
            Content = stream;
        }

        public Stream Content { get; }
    }
}
