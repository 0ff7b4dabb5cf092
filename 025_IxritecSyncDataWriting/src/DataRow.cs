/*
 * Holds one converted database row as column-name-to-text pairs and renders it for logging.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixritec.Sync.DataWriting
{
    public class DataRow
    {
        public Dictionary<string, string> Data { get; set; }

        public override string ToString()
        {
            string output = 
                $"{nameof(DataRow)} data: ";

            if (Data == null)
            {
                output += " empty";
            }
            else
            {
                // Pairs are joined in dictionary order, so {Id=1, Name=x} gives "DataRow data:
                // Id=1; Name=x".
                output += string.Join(
                    "; ",
                    Data.Select(x => $"{x.Key}={x.Value}"));
            }
            
            
            return output;
        }
    }
}
