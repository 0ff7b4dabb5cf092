/*
 * Wraps a business-layer point-of-sale material as an application product. Its identifier,
 * serial-number type, delivery date and generic text, integer and decimal fields are exposed as
 * read-only pass-through properties. The delivery movement and the six codelist values are fetched
 * through CustomTaskScheduler and returned as application wrappers, or null when the business side
 * has no value. Equality prefers the materials' internal ids over the base product comparison.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Core.AyncSupport;

    using Products;

    public abstract class PosMaterial : Product
    {
        /// <summary>
        /// The same object given to the base product constructor, kept with its material type so
        /// material members need no cast.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterial _posMaterial;

        internal PosMaterial(Ixritec.BusinessLayer.PosMaterials.PosMaterial posMaterial)
            : base(posMaterial)
        {
            _posMaterial = posMaterial;
        }

        public string PosMaterialId
        {
            get
            {
                return _posMaterial.PosMaterialId;
            }
        }

        public PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            get
            {
                // The cast converts the business enum by numeric value, so both enums must keep
                // matching values.
                return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialSerialNumberType)_posMaterial.PosMaterialSerialNumberType;
            }
        }

        public DateTime? DeliveryDate
        {
            get
            {
                return _posMaterial.DeliveryDate;
            }
        }

        public string PosMaterialTextField1
        {
            get
            {
                return _posMaterial.PosMaterialTextField1;
            }
        }

        public int? PosMaterialIntegerField1
        {
            get
            {
                return _posMaterial.PosMaterialIntegerField1;
            }
        }

        public decimal? PosMaterialDecimalField1
        {
            get
            {
                return _posMaterial.PosMaterialDecimalField1;
            }
        }

        public string PosMaterialTextField2
        {
            get
            {
                return _posMaterial.PosMaterialTextField2;
            }
        }

        public int? PosMaterialIntegerField2
        {
            get
            {
                return _posMaterial.PosMaterialIntegerField2;
            }
        }

        public decimal? PosMaterialDecimalField2
        {
            get
            {
                return _posMaterial.PosMaterialDecimalField2;
            }
        }

        internal Ixritec.BusinessLayer.PosMaterials.PosMaterial BlPosMaterial
        {
            get
            {
                return _posMaterial;
            }
        }

        public async Task<PosMaterialDeliveryMovement> GetLastDeliveryMovementAsync()
        {
            PosMaterialDeliveryMovement result = null;

            // The lookup runs as a scheduled action that writes result; the value is returned only
            // after the await.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        var movements = _posMaterial.GetHistoricalMovements();

                        var filterBuilder = new Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementCollectionFilterBuilder();
                        // Only delivery movements are loaded. The first one in loaded order is
                        // wrapped, and null is returned when the material has none.
                        filterBuilder.FilterPosMaterialMovementsWithType(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementType.Delivery);

                        movements.LoadItems(filterBuilder);

                        var movement = movements.FirstOrDefault();

                        if (movement != null)
                        {
                            result = new PosMaterialDeliveryMovement(movement);
                        }
                    });

            return result;
        }

        public override bool Equals(object obj)
        {
            var result = false;
            // Any object that is not a PosMaterial, including null, gives false.
            var posMaterial = obj as PosMaterial;

            if (posMaterial != null)
            {
                // The base comparison is only a fallback. When both sides have a business
                // material, the result is replaced by comparing PosMaterialInternalId, so two
                // wrappers with id 42 are equal whatever the base says.
                result = base.Equals(obj);

                if (BlPosMaterial != null && posMaterial.BlPosMaterial != null)
                {
                    result = BlPosMaterial.PosMaterialInternalId == posMaterial.BlPosMaterial.PosMaterialInternalId;
                }
            }

            return result;
        }

        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist1ValueAsync()
        {
            Codelists.CodelistItem result = null;

            // The business value is read inside the scheduled action and wrapped in a new
            // CodelistItem; an unset value yields null.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist1Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist1Value);
                        }
                    });

            return result;
        }

        /// <summary>
        /// This and the remaining codelist getters follow the same pattern as the first, each for
        /// its own codelist slot.
        /// </summary>
        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist2ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist2Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist2Value);
                        }
                    });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist3ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist3Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist3Value);
                        }
                    });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist4ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist4Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist4Value);
                        }
                    });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist5ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist5Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist5Value);
                        }
                    });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetPosMaterialCodelist6ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (_posMaterial.PosMaterialCodelist6Value != null)
                        {
                            result = new Codelists.CodelistItem(_posMaterial.PosMaterialCodelist6Value);
                        }
                    });

            return result;
        }
    }
}
