/*
 * Describes how a list item is displayed: a title, subtext rows, labels, a value pair and special
 * items, each referring to data by TKey. Labels and SpecialItems are untyped lists filled through
 * MixedDataConverter, so their entries arrive as JObjects with capitalised property names.
 * GetAllKeys inspects those entries by their Type and Value properties. GetAllKeys gathers every
 * key the layout references, including default(TKey) placeholders and repeats, and leaves
 * filtering to ModuleConfiguration.GetFields.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Data;

namespace Ixritec.ApplicationLayer.Core.JsonConfiguration
{
    public class ListItemConfiguration<TKey>
    {
        public ListItemConfiguration()
        {
            Labels = new List<object>();
            SubtextRows = new List<SubtextRowData<TKey>>();
            Labels = new List<object>();
            SpecialItems = new List<object>();
        }

        public bool DisplayImage { get; set; }

        public MultilineTextData<TKey> Title { get; set; }

        public List<SubtextRowData<TKey>> SubtextRows { get; set; }

        [JsonConverter(typeof(MixedDataConverter))]
        public List<object> Labels { get; set; }

        public ValueData<TKey> Values { get; set; }

        [JsonConverter(typeof(MixedDataConverter))]
        public List<object> SpecialItems { get; set; }

        /// <summary>
        /// Keys come out in this order: title, subtext rows, labels, special items, then primary
        /// and secondary values. For example, title Name, one row with City, label
        /// {"Value":"State"} and primary Price give Name, City, State, Price. SubtextRows, Labels,
        /// SpecialItems and every row's Values must be non-null, or SelectMany throws. A row whose
        /// JSON lacks Values, or a list set to null in JSON, leaves them null.
        /// </summary>
        internal virtual List<TKey> GetAllKeys()
        {
            var fields = new List<TKey>();

            if (Title != null)
            {
                fields.Add(Title.Value);
            }

            fields.AddRange(
                SubtextRows.SelectMany(
                    subtextRowData => subtextRowData.Values.Select(subTextRowDataValue => subTextRowDataValue.Value)));

            fields.AddRange(
                Labels.SelectMany(
                    x =>
                    {
                        // Entries that are not JObjects, such as plain strings, contribute no
                        // keys.
                        var labelsAsJObject = x as JObject;
                        if (labelsAsJObject != null)
                        {
                            // A label with a Type is read as a special item. Each nested JObject
                            // yields its Value, or default(TKey) when it has none. Each nested
                            // non-object yields default(TKey), for example null for string keys or
                            // 0 for int keys.
                            if (labelsAsJObject["Type"] != null)
                            {
                                return
                                    labelsAsJObject.ToObject<SpecialItemData<TKey>>()
                                        .Values.Select(
                                            labelData =>
                                            {
                                                var labelDataAsJObject = labelData as JObject;
                                                return ((labelDataAsJObject != null) &&
                                                               (labelDataAsJObject.Type == JTokenType.Object)
                                                          ? labelDataAsJObject.ToObject<BaseAttributeData<TKey>>().Value
                                                          : default(TKey));
                                            });
                            }
                            else if (labelsAsJObject["Value"] != null)
                            {
                                // A label without Type but with Value yields exactly one key.
                                return new List<TKey> {labelsAsJObject.ToObject<LabelData<TKey>>().Value};
                            }
                        }

                        return Enumerable.Empty<TKey>();
                    }));

            fields.AddRange(
                SpecialItems.SelectMany(
                    x =>
                    {
                        var itemAsJObject = x as JObject;
                        if (itemAsJObject != null)
                        {
                            // Type takes precedence over Value when a special item has both.
                            if (itemAsJObject["Type"] != null)
                            {
                                return
                                    itemAsJObject.ToObject<SpecialItemData<TKey>>()
                                        .Values.Select(
                                            specialItemData =>
                                            {
                                                var specialItem = specialItemData as JObject;
                                                // A nested entry without a Value yields
                                                // default(TKey) rather than being skipped, so the
                                                // list keeps one slot per nested entry.
                                                return
                                                    ((specialItem != null) && (specialItem["Value"] != null)
                                                          ? specialItem.ToObject<BaseAttributeData<TKey>>().Value
                                                          : default(TKey));
                                            });
                            }
                            else if (itemAsJObject["Value"] != null)
                            {
                                // A special item without Type but with Value is read as a plain
                                // attribute entry and yields one key.
                                return new List<TKey> { itemAsJObject.ToObject<BaseAttributeData<TKey>>().Value };
                            }
                        }

                        return Enumerable.Empty<TKey>();
                    }));

            // Values, Primary and Secondary are each optional; missing parts add nothing.
            if (Values != null)
            {
                if (Values.Primary != null)
                {
                    fields.Add(Values.Primary.Value);
                }

                if (Values.Secondary != null)
                {
                    fields.Add(Values.Secondary.Value);
                }
            }

            return fields;
        }
    }
}
