/*
 * One subtext row: a MaxLines count and the keyed attribute entries shown in it. GetAllKeys reads
 * each entry's key.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class SubtextRowData<TKey>
    {
        public int MaxLines { get; set; }

        public List<BaseAttributeData<TKey>> Values { get; set; }
    }
}
