/*
 * Maps each movement type to the text stored for it in the database and back. The dictionary holds
 * four pairs, and both directions read from it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.PosMaterials
{
      internal class PosMaterialMovementTypeToDbValueConverter
      {
            private const string Delivery = "POS to Customer";
            private const string Pickup = "POS from Customer";
            private const string DeliveryRequest = "POS to Customer request";
            private const string PickupRequest = "POS from Customer request";

            private static readonly Dictionary<PosMaterialMovementType, string> Items = new Dictionary<PosMaterialMovementType, string>
            {
                  {
                        PosMaterialMovementType.Delivery, Delivery
                  },
                  {
                        PosMaterialMovementType.Pickup, Pickup
                  },
                  {
                        PosMaterialMovementType.DeliveryRequest, DeliveryRequest
                  },
                  {
                        PosMaterialMovementType.PickupRequest, PickupRequest
                  }
            };

            /// <summary>
            /// Dictionary indexing, so any type value without an entry throws KeyNotFoundException.
            /// </summary>
            internal string GetDbIdentifier(PosMaterialMovementType type)
            {
                  return Items[type];
            }

            /// <summary>
            /// Matching ignores case, so "pos to customer" returns Delivery. If no stored text
            /// matches, First throws InvalidOperationException.
            /// </summary>
            internal PosMaterialMovementType Convert(string type)
            {
                  return Items.First(x => string.Compare(type, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0)
                        .Key;
            }
      }
}
