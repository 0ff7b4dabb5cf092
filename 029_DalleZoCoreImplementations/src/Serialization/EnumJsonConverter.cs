using Newtonsoft.Json.Converters;

namespace DalleZo.Core.Implementations.Serialization
{
    /// <summary>
    /// Writes an enum as its member name and reads it back from the name (or the number), through
    /// Newtonsoft's string enum converter.
    /// </summary>
    public class EnumJsonConverter : StringEnumConverter
    {
    }
}
