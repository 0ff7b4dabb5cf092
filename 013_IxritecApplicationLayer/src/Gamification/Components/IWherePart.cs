using System.Text;
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    // The interface intentionally has internal modifier for not to access it from outside official API 

    /// <summary>
    /// Represents a sql parameters as filters
    /// </summary>
    internal interface IWherePart
    {
        /// <summary>
        /// Method that appends the internal state of this object as a sql query to given string builder
        /// </summary>
        /// <param name="stringBuilder">String builder to which the where clause should be appended</param>
        void AppendToStringBuilder(StringBuilder stringBuilder);
    }
}
