/*
 * Exposes a business-layer assortment typology's internal id and name, and treats two wrappers as
 * equal when their internal ids match.
 */
using System;
using BlAssortmentTypology = Ixritec.BusinessLayer.Customers.Assortment.AssortmentTypology;
namespace Ixritec.ApplicationLayer.Customers.Assortment
{
    public class AssortmentTypology
    {
        internal readonly BlAssortmentTypology AssortmentTypologyBl;

        internal AssortmentTypology(BlAssortmentTypology assortmentTypology)
        {
            AssortmentTypologyBl = assortmentTypology;
        }

        public int AssortmentTypologyInternalId
        {
            get
            {
                return this.AssortmentTypologyBl.AssortmentTypologyInternalId;
            }
        }

        public string Name
        {
            get
            {
                return this.AssortmentTypologyBl.Name;
            }
        }

        /// <summary>
        /// Any AssortmentTypology with the same internal id is equal, for example two wrappers
        /// around different business objects that both have id 7. Any other object falls back to
        /// reference equality, so null gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = base.Equals(obj);
            AssortmentTypology value = obj as AssortmentTypology;

            if (value != null)
            {
                result = value.AssortmentTypologyInternalId.Equals(AssortmentTypologyInternalId);
            }

            return result;
        }
    }
}
