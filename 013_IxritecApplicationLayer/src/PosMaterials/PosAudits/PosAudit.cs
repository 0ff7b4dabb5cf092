/*
 * Presents a finalized business-layer POS audit to the application layer and splits its items into
 * new, missing and found lists, plus a list of all items. InitItemsCollectionsIfNeeded fills the
 * lists once, and SortItemsColectionsIfNeeded then sorts them once, each guarded by its own flag.
 * Every Get…PosAuditItemsAsync method runs both steps and wraps the resulting list in a
 * CollectionPresenter. An item without a serial number whose counted and expected quantities
 * differ, and which is neither purely new nor purely missing, appears twice: once as found and
 * once as new or missing. Printing, template lookup, user lookup and customer lookup run their
 * business-layer work through CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class PosAudit
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.FinalPosAudit _finalPosAudit;
        private List<NewPosAuditItem> _newItems;
        /// <summary>
        /// Holds every wrapper, including the second wrapper created for partly found items without
        /// serial numbers, so its count can exceed the number of business-layer items.
        /// </summary>
        private List<PosAuditItem> _allItems;
        private List<MissingPosAuditItem> _missingItems;
        private List<FoundPosAuditItem> _foundItems;
        /// <summary>
        /// Loading and sorting are tracked separately because sorting is awaited after the
        /// scheduled load completes.
        /// </summary>
        private bool _areItemsLoaded;
        private bool _areItemsSorted;

        internal PosAudit(Ixritec.BusinessLayer.PosMaterials.PosAudits.FinalPosAudit finalPosAudit)
        {
            _finalPosAudit = finalPosAudit;
            _newItems = new List<NewPosAuditItem>();
            _allItems = new List<PosAuditItem>();
            _missingItems = new List<MissingPosAuditItem>();
            _foundItems = new List<FoundPosAuditItem>();
            _areItemsLoaded = false;
            _areItemsSorted = false;
        }

        public DateTime Created
        {
            get { return _finalPosAudit.Created; }
        }

        public string TextField
        {
            get { return _finalPosAudit.TextField; }
        }

        public int? IntegerField
        {
            get { return _finalPosAudit.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _finalPosAudit.DecimalField; }
        }

		internal Ixritec.BusinessLayer.PosMaterials.PosAudits.FinalPosAudit BlFinalPosAudit
        {
            get { return _finalPosAudit; }
        }

        /// <summary>
        /// These counts read the lists directly and do not trigger loading, so they are 0 until
        /// InitItemsCollectionsIfNeeded has run.
        /// </summary>
        internal int NewItemsCount
        {
            get { return _newItems.Count; }
        }

        internal int MissingItemsCount
        {
            get { return _missingItems.Count; }
        }

        internal int FoundItemsCount
        {
            get { return _foundItems.Count; }
        }

        public int DocumentCountWithSameCreatedDate { get; internal set; }

        /// <summary>
        /// Loading runs on the scheduler first, so the sorter sees the filled lists. The presenter
        /// wraps the list instance that sorting leaves in the field.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<PosAuditItem>> GetPosAuditItemsAsync()
        {
            await CustomTaskScheduler.Schedule(() => InitItemsCollectionsIfNeeded());
            await SortItemsColectionsIfNeeded();
            return new Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<PosAuditItem>(_allItems);
        }

        public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<NewPosAuditItem>> GetNewPosAuditItemsAsync()
        {
            await CustomTaskScheduler.Schedule(() => InitItemsCollectionsIfNeeded());
            await SortItemsColectionsIfNeeded();
            return new Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<NewPosAuditItem>(_newItems);
        }

        public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<MissingPosAuditItem>> GetMissingPosAuditItemsAsync()
        {
            await CustomTaskScheduler.Schedule(() => InitItemsCollectionsIfNeeded());
            await SortItemsColectionsIfNeeded();
            return new Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<MissingPosAuditItem>(_missingItems);
        }

        public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<FoundPosAuditItem>> GetFoundPosAuditItemsAsync()
        {
            await CustomTaskScheduler.Schedule(() => InitItemsCollectionsIfNeeded());
            await SortItemsColectionsIfNeeded();
            return new Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<FoundPosAuditItem>(_foundItems);
        }

        /// <summary>
        /// An exception from the business-layer Print is captured inside the scheduled work and
        /// rethrown here after the await, so the caller receives it from this method. A null print
        /// file yields a null result.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Infrastructure.Printing.PrintFile> PrintAsync(Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate printTemplate, Ixritec.ApplicationLayer.Infrastructure.Printing.PrintEngineExportType printEngineExportType)
        {
            Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    try
                    {
                        printFile = _finalPosAudit.Print(printTemplate.BlPosAuditPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                });

            if (exception != null)
            {
                throw exception;
            }

            Ixritec.ApplicationLayer.Infrastructure.Printing.PrintFile result = null;
            if (printFile != null)
            {
                result = new Ixritec.ApplicationLayer.Infrastructure.Printing.PrintFile(printFile);
            }
            return result;
        }

        /// <summary>
        /// The filter is built on the calling side and limited to POS audit templates and to the
        /// session's supported formats, while only the loading runs on the scheduler. Each loaded
        /// template is cast to the POS audit template type, which relies on that filter.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate>> GetAvailablePrintTemplates()
        {
            List<Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate> printtemplates = new List<Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate>();
            var filter = new Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterPosAuditPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollection templates = new Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollection();
                    templates.LoadItems(filter);
                    foreach (Ixritec.BusinessLayer.PrintTemplates.PrintTemplate template in templates)
                    {
                        printtemplates.Add(new Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate((Ixritec.BusinessLayer.PrintTemplates.PosAuditPrintTemplate)template));
                    }
                });

            return new Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Returns null when the audit has no user. Otherwise it wraps the business-layer user on
        /// the scheduler, creating a new wrapper on each call.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Users.User> GetUserAsync()
        {
            Ixritec.ApplicationLayer.Users.User result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalPosAudit.User != null)
                    {
                        result = new Ixritec.ApplicationLayer.Users.User(_finalPosAudit.User);
                    }
                });
            return result;
        }

        /// <summary>
        /// Returns null when the audit has no customer, and each call otherwise creates a new
        /// wrapper.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Customers.Customer> GetCustomerAsync()
        {
            Ixritec.ApplicationLayer.Customers.Customer result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalPosAudit.Customer != null)
                    {
						result = new Ixritec.ApplicationLayer.Customers.Customer(_finalPosAudit.Customer);
					}
                });
            return result;
        }

        /// <summary>
        /// Classifies each business-layer item in one pass. An item is new when nothing was
        /// expected but some was counted, missing when something was expected but none was counted,
        /// and found otherwise. For example, expected 0 with quantity 2 is new, expected 4 with
        /// quantity 0 is missing, and expected 4 with quantity 4 is found. Nothing clears the
        /// lists, so only the flag prevents duplicates on a repeat call.
        /// </summary>
        internal void InitItemsCollectionsIfNeeded()
        {
            if (!_areItemsLoaded)
            {
                Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemCollection posAuditItems = _finalPosAudit.PosAuditItems;
                posAuditItems.LoadItems();
                foreach (Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem in posAuditItems)
                {
                    if (IsNewPosAuditItem(posAuditItem))
                    {
                        CreateNewPosAuditItem(posAuditItem, false);
                    }
                    else if (IsMissingPosAuditItem(posAuditItem))
                    {
                        CreateMissingPosAuditItem(posAuditItem, false);
                    }
                    else
                    {
                        CreateFoundPosAuditItem(posAuditItem);
                    }
                }
                _areItemsLoaded = true;
            }
        }

        /// <summary>
        /// Each sorter returns a list that replaces the field, so a presenter created before
        /// sorting would keep the unsorted list. For this reason every getter sorts before creating
        /// its presenter.
        /// </summary>
        private async Task SortItemsColectionsIfNeeded()
        {
            if (!_areItemsSorted)
            {
                _allItems = await PosMaterialListSorter.SortPosAuditItemsAsync(_allItems);
                _newItems = await PosMaterialListSorter.SortNewPosAuditItemsAsync(_newItems);
                _missingItems = await PosMaterialListSorter.SortMissingPosAuditItemsAsync(_missingItems);
                _foundItems = await PosMaterialListSorter.SortFoundPosAuditItemsAsync(_foundItems);
                _areItemsSorted = true;
            }
        }

        /// <summary>
        /// Expected 0 with quantity 0 is neither new nor missing, so that item falls through to
        /// found.
        /// </summary>
        private bool IsNewPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem)
        {
            return posAuditItem.ExpectedQuantity == decimal.Zero && posAuditItem.Quantity > decimal.Zero;
        }

        private bool IsMissingPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem)
        {
            return posAuditItem.ExpectedQuantity > decimal.Zero && posAuditItem.Quantity == decimal.Zero;
        }

        /// <summary>
        /// Picks the wrapper by serial-number type. The downcast assumes the business-layer item's
        /// runtime type matches that type, and otherwise it throws InvalidCastException. Only the
        /// variant without a serial number receives hideFormAnswer. Each wrapper is added to
        /// _newItems and _allItems.
        /// </summary>
        private void CreateNewPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem, bool hideFormAnswer)
        {
            NewPosAuditItem newPosAuditItem;
            if (posAuditItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                newPosAuditItem = new NewPosAuditItemWithSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber)posAuditItem);
            }
            else
            {
                newPosAuditItem = new NewPosAuditItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber)posAuditItem, hideFormAnswer);
            }
            _newItems.Add(newPosAuditItem);
            _allItems.Add(newPosAuditItem);
        }

        /// <summary>
        /// Follows the same rules as CreateNewPosAuditItem, but adds the wrapper to _missingItems
        /// and _allItems.
        /// </summary>
        private void CreateMissingPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem, bool hideFormAnswer)
        {
            MissingPosAuditItem missingPosAuditItem;
            if (posAuditItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                missingPosAuditItem = new MissingPosAuditItemWithSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber)posAuditItem);
            }
            else
            {
                missingPosAuditItem = new MissingPosAuditItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber)posAuditItem, hideFormAnswer);
            }
            _missingItems.Add(missingPosAuditItem);
            _allItems.Add(missingPosAuditItem);
        }
        /// <summary>
        /// Serial-numbered items are added only as found. An item without a serial number also gets
        /// a second wrapper over the same business-layer item, with its form answer hidden, when
        /// the quantities differ. For example, expected 5 with quantity 3 gives FoundQuantity 3
        /// plus a missing item with MissingQuantity 2. Expected 2 with quantity 6 gives
        /// FoundQuantity 2 plus a new item with Quantity 4. The second wrapper enters _allItems
        /// before the found one.
        /// </summary>
        private void CreateFoundPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem)
        {
            FoundPosAuditItem foundPosAuditItem;
            if (posAuditItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                foundPosAuditItem = new FoundPosAuditItemWithSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithSerialNumber)posAuditItem);
            }
            else
            {
                foundPosAuditItem = new FoundPosAuditItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItemWithoutSerialNumber)posAuditItem);

                if (posAuditItem.ExpectedQuantity < posAuditItem.Quantity)
                {
                    CreateNewPosAuditItem(posAuditItem, true);
                }
                else if (posAuditItem.ExpectedQuantity > posAuditItem.Quantity)
                {
                    CreateMissingPosAuditItem(posAuditItem, true);
                }
            }
            
            _foundItems.Add(foundPosAuditItem);
            _allItems.Add(foundPosAuditItem);
        }
        /// <summary>
        /// Two audits are equal when both wrap a business-layer audit with the same
        /// PosDetailInternalId. If either wrapper lacks one, the result is reference equality from
        /// base.Equals, and null or a non-PosAudit object is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            PosAudit other = obj as PosAudit;
            if (other != null)
            {
                result = base.Equals(obj);

                if (this.BlFinalPosAudit != null && other.BlFinalPosAudit != null)
                {
                    result = this.BlFinalPosAudit.PosDetailInternalId == other.BlFinalPosAudit.PosDetailInternalId;
                }
            }
            return result;
        }
    }
}
