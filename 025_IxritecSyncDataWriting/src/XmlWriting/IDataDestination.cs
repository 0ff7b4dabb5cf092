/*
 * Output target written element by element, with attributes added to the open element, plus a
 * length.
 */
namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public interface IDataDestination
    {
        void WriteStartElement(string element);

        void WriteAttributeString(string name, string value);

        void WriteEndElement(string element);

        int Length { get; }
    }
}
