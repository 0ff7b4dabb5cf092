/*
 * Request content carrying a string body, with equality based on the body and the content type.
 */
#region REFERENCES

#endregion

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class NetworkClientStringContent:NetworkClientContent
    {
        public NetworkClientStringContent(string content)
        {
            Content = content;
        }

        public string Content { get; private set; }

        public override bool Equals(object obj)
        {
            bool isEqual = false;
            NetworkClientStringContent objNetworkClientStringContent = obj as NetworkClientStringContent;
            if (objNetworkClientStringContent != null)
            {
                // NetworkClientContent does not override Equals, so base.Equals is reference
                // equality and the same instance matches first.
                isEqual = base.Equals(obj);
                if (!isEqual)
                {
                    // Otherwise the two are equal when Content and ContentType match under string
                    // ==. Disposition fields are ignored, so parts that differ only in disposition
                    // name compare equal.
                    isEqual = (objNetworkClientStringContent.Content == Content) && (objNetworkClientStringContent.ContentType == ContentType);
                }
            }

            return isEqual;
        }
    }
}
