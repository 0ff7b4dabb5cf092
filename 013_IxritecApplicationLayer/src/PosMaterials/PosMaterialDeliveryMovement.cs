/*
 * Represents a delivery of point-of-sale material and offers its items, the print templates that
 * can print it, and printing itself. Each operation does its business-layer work inside
 * CustomTaskScheduler and wraps the results in application types. Items and templates are returned
 * as CollectionPresenter lists. Printing passes failures from the scheduled action back to the
 * caller.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Core.AyncSupport;
    using Core.Presenters;

    using Infrastructure.Printing;

    using PrintTemplates;

    public class PosMaterialDeliveryMovement : PosMaterialMovement
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement _posMaterialMovement;

        internal PosMaterialDeliveryMovement(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovement posMaterialMovement)
            : base(posMaterialMovement)
        {
            _posMaterialMovement = posMaterialMovement;
        }

        /// <summary>
        /// Loads all movement items of the delivery and converts each one according to its
        /// serial-number type; an empty delivery gives an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<PosMaterialDeliveryMovementItem>> GetDeliveryItemsAsync()
        {
            var items = new List<PosMaterialDeliveryMovementItem>();

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        var itemsCollection = _posMaterialMovement.PosMaterialMovementItems;
                        itemsCollection.LoadItems();

                        foreach (var posMaterialMovementItem in itemsCollection)
                        {
                            items.Add(CreateMovementItem(posMaterialMovementItem));
                        }
                    });

            return new CollectionPresenter<PosMaterialDeliveryMovementItem>(items);
        }

        private static PosMaterialDeliveryMovementItem CreateMovementItem(Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementItem posMaterialMovementItem)
        {
            PosMaterialDeliveryMovementItem posMaterialDeliveryMovementItem;

            // Only items marked WithSerialNumber get the serial variant. Every other type is cast
            // to the business item without a serial number, so each business item must be of the
            // matching delivery class or the cast throws.
            if (posMaterialMovementItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                posMaterialDeliveryMovementItem = new PosMaterialDeliveryMovementItemWithSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosMaterialDeliveryMovementItemWithSerialNumber)posMaterialMovementItem);
            }
            else
            {
                posMaterialDeliveryMovementItem = new PosMaterialDeliveryMovementItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosMaterialDeliveryMovementItemWithoutSerialNumber)posMaterialMovementItem);
            }

            return posMaterialDeliveryMovementItem;
        }

        public async Task<CollectionPresenter<PosMaterialMovementGivePrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            var printtemplates = new List<PosMaterialMovementGivePrintTemplate>();

            // The filter is built before scheduling and captured by the action. It keeps only
            // give-movement templates in formats the current session supports.
            var filter = new Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterPosMaterialMovementGivePrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        var printTemplatesCollection = new Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollection();
                        printTemplatesCollection.LoadItems(filter);

                        foreach (var printTemplate in printTemplatesCollection)
                        {
                            // Each loaded template is cast to the give-movement template type,
                            // relying on the filter having kept only those.
                            printtemplates.Add(new PosMaterialMovementGivePrintTemplate((Ixritec.BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate)printTemplate));
                        }
                    });

            return new CollectionPresenter<PosMaterialMovementGivePrintTemplate>(printtemplates);
        }

        public async Task<PrintFile> PrintAsync(PosMaterialMovementGivePrintTemplate givePrintTemplate, PrintEngineExportType printEngineExportType)
        {
            PrintFile result = null;
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            // An exception thrown by Print inside the scheduled action is caught there and
            // rethrown after the await, so it reaches the caller of PrintAsync.
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    try
                    {
                        // The export type is cast between the application and business enums by
                        // numeric value.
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

            // A null print file from the business layer gives a null result instead of a wrapper.
            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }
    }
}
