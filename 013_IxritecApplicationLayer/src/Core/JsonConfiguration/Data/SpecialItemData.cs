using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class SpecialItemData<TKey> : BaseEmptyAttributeData
    {
        public SpecialItemData()
        {
            // Starts empty when the JSON omits Values.
            Values = new List<object>();
        }

        /// <summary>
        /// defined type how will be item shown
        /// </summary>
        public TKey Type { get; set; }

        /// <summary>
        /// contains list of data used for showing special item
        /// </summary>
        [JsonConverter(typeof(MixedDataConverter))]
        public List<object> Values { get; set; }
    }
}
