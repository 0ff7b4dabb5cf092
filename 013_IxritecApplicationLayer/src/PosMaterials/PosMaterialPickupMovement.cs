/*
 * Pickup-type movement that adds three operations to the shared movement wrapper: listing its
 * items, listing the print templates that apply to it, and printing it. Each operation does its
 * business-layer work inside an awaited CustomTaskScheduler.Schedule callback. That callback fills
 * locals, which become application-layer wrappers or a CollectionPresenter after the await. Each
 * item is mapped to the serial-number or the quantity item class according to its serial number
 * type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialPickupMovement : PosMaterialMovement
    {
        /// <summary>
        /// The same business object the base class holds. It is kept here too because the base
        /// field is private and the methods below need it.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement _posMaterialMovement;

        internal PosMaterialPickupMovement(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement posMaterialMovement)
            : base(posMaterialMovement)
        {
            _posMaterialMovement = posMaterialMovement;
        }

        public async Task<CollectionPresenter<PosMaterialPickupMovementItem>> GetPickupItemsAsync()
        {
            List<PosMaterialPickupMovementItem> items = new List<PosMaterialPickupMovementItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var posMaterialMovementItems = _posMaterialMovement.PosMaterialMovementItems;
                // The item collection is loaded on every call to this method, before it is
                // enumerated below.
                posMaterialMovementItems.LoadItems();

                foreach (var posMaterialMovementItem in posMaterialMovementItems)
                {
                    items.Add(CreateMovementItem(posMaterialMovementItem));
                }
            });

            return new CollectionPresenter<PosMaterialPickupMovementItem>(items);
        }

        private static PosMaterialPickupMovementItem CreateMovementItem(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementItem posMaterialMovementItem)
        {
            // Only items marked WithSerialNumber get the serial-number wrapper; every other serial
            // number type falls through to the quantity wrapper. Either cast throws
            // InvalidCastException if the business item's class does not match its serial number
            // type.
            if (posMaterialMovementItem.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                return new PosMaterialPickupMovementItemWithSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithSerialNumber) posMaterialMovementItem);
            }

            return new PosMaterialPickupMovementItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItemWithoutSerialNumber) posMaterialMovementItem);
        }

        public async Task<CollectionPresenter<PosMaterialMovementTakePrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            List<PosMaterialMovementTakePrintTemplate> printtemplates = new List<PosMaterialMovementTakePrintTemplate>();

            BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            // The filter is built outside the scheduled callback and used by LoadItems inside it.
            // It narrows the templates by kind and by the formats listed in the session's
            // SupportedPrintTemplateFormats.
            filter.FilterPosMaterialMovementTakePrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PrintTemplates.PrintTemplateCollection posMaterialprintTemplatesCollection = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                posMaterialprintTemplatesCollection.LoadItems(filter);

                // The explicit loop variable type casts each loaded template, so an element of any
                // other template class would throw InvalidCastException.
                foreach (BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate posMaterialPrintTakeTemplate in posMaterialprintTemplatesCollection)
                {
                    printtemplates.Add(new PosMaterialMovementTakePrintTemplate(posMaterialPrintTakeTemplate));
                }
            });

            return new CollectionPresenter<PosMaterialMovementTakePrintTemplate>(printtemplates);
        }

        public async Task<PrintFile> PrintAsync(PosMaterialMovementTakePrintTemplate givePrintTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            // An exception from the business print call is caught inside the callback and rethrown
            // here after the await, so it reaches the caller of PrintAsync.
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // The export type is converted by numeric value to the business enum.
                    printFile = _posMaterialMovement.Print(givePrintTemplate.BlPosMaterialMovementPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            PrintFile applicationLayerPrintFile = null;

            // A null business print file gives a null result rather than an empty wrapper.
            if (printFile != null)
            {
                applicationLayerPrintFile = new PrintFile(printFile);
            }

            return applicationLayerPrintFile;
        }
    }
}
