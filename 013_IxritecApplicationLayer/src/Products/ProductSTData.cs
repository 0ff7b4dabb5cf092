/*
 * Presents a product's sales-team data to the UI layer by wrapping a business-layer object. Create
 * must be used to build it; it converts the twelve codelist values into CodelistItem objects once,
 * at creation. All other scalar properties read through to the wrapped object each time they are
 * accessed. The two async methods do their loading inside CustomTaskScheduler.Schedule, and each
 * call loads again and returns a new presenter. Attachments are wrapped as Attachment objects, and
 * general info is turned into editable field groups bound to this instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.ApplicationLayer.Products.Quota;

namespace Ixritec.ApplicationLayer.Products
{
        public class ProductSTData
        {
                #region Fields

                /// <summary>
                /// This is the wrapped business-layer object. Every non-codelist property reads it
                /// on each access, so changes made to it are visible without rebuilding this
                /// wrapper.
                /// </summary>
                private readonly global::Ixritec.BusinessLayer.Products.ProductSTData _productSTData;
                /// <summary>
                /// The repository turns a loaded general-info collection into field groups for
                /// GetGenInfoFieldsAsync. Each instance creates its own.
                /// </summary>
                private readonly GenInfoFieldRepository _genInfoFieldRepository;

                /// <summary>
                /// The twelve codelist fields are set only in Create's object initializer and never
                /// change afterwards. A field is null when the matching business value was null.
                /// </summary>
                private CodelistItem _sTCodelist1Value;
                private CodelistItem _sTCodelist2Value;
                private CodelistItem _sTCodelist3Value;
                private CodelistItem _sTCodelist4Value;
                private CodelistItem _sTCodelist5Value;
                private CodelistItem _sTCodelist6Value;
                private CodelistItem _sTCodelist7Value;
                private CodelistItem _sTCodelist8Value;
                private CodelistItem _sTCodelist9Value;
                private CodelistItem _sTCodelist10Value;
                private CodelistItem _sTCodelist11Value;
                private CodelistItem _sTCodelist12Value;

                #endregion

                #region Constructors

                /// <summary>
                /// The constructor is private, so instances come only from Create, which also fills
                /// in the codelist fields.
                /// </summary>
                private ProductSTData(
                    global::Ixritec.BusinessLayer.Products.ProductSTData productSTData)
                {
                        _productSTData = productSTData;
                        _genInfoFieldRepository = new GenInfoFieldRepository();
                }

                #endregion

                #region Properties

                public CodelistItem STCodelist1Value
                {
                        get { return _sTCodelist1Value; }
                }

                public CodelistItem STCodelist2Value
                {
                        get { return _sTCodelist2Value; }
                }

                public CodelistItem STCodelist3Value
                {
                        get { return _sTCodelist3Value; }
                }

                public CodelistItem STCodelist4Value
                {
                        get { return _sTCodelist4Value; }
                }

                public CodelistItem STCodelist5Value
                {
                        get { return _sTCodelist5Value; }
                }

                public CodelistItem STCodelist6Value
                {
                        get { return _sTCodelist6Value; }
                }

                public CodelistItem STCodelist7Value
                {
                        get { return _sTCodelist7Value; }
                }

                public CodelistItem STCodelist8Value
                {
                        get { return _sTCodelist8Value; }
                }

                public CodelistItem STCodelist9Value
                {
                        get { return _sTCodelist9Value; }
                }

                public CodelistItem STCodelist10Value
                {
                        get { return _sTCodelist10Value; }
                }

                public CodelistItem STCodelist11Value
                {
                        get { return _sTCodelist11Value; }
                }

                public CodelistItem STCodelist12Value
                {
                        get { return _sTCodelist12Value; }
                }

                /// <summary>
                /// The attributes give this value's allowed size: at most 14 digits, of which at
                /// most 4 are decimal places.
                /// </summary>
                [MaxCountOfDigits(14)]
                [MaxCountOfDecimalPlaces(4)]
                public Decimal? STDecimalField
                {
                        get { return _productSTData.STDecimalField; }
                }

                [MaxCountOfDigits(14)]
                [MaxCountOfDecimalPlaces(4)]
                public Decimal? STDecimalField2
                {
                        get { return _productSTData.STDecimalField2; }
                }

                public String STTextField
                {
                        get { return _productSTData.STTextField; }
                }

                public Int32? STIntegerField
                {
                        get { return _productSTData.STIntegerField; }
                }

                public Int32? STIntegerField2
                {
                        get { return _productSTData.STIntegerField2; }
                }

                public String STTextField2
                {
                        get { return _productSTData.STTextField2; }
                }

                public Boolean IsUsableForCompensation
                {
                        get { return _productSTData.IsUsableForCompensation; }
                }

                public Boolean IsHighlighted
                {
                        get { return _productSTData.IsHighlighted; }
                }

                public Boolean IsPromo
                {
                        get { return _productSTData.IsPromo; }
                }
                
                public String STNote
                {
                        get { return _productSTData.STNote; }
                }

                /// <summary>
                /// This gives other application-layer code access to the underlying business-layer
                /// object.
                /// </summary>
                internal global::Ixritec.BusinessLayer.Products.ProductSTData BlProductSTData
                {
                        get { return _productSTData; }
                }

                #endregion

                #region Methods

                /// <summary>
                /// The collection is loaded and wrapped inside the scheduled work, and the result
                /// is handed out through the captured variable once the await finishes. Each call
                /// loads again.
                /// </summary>
                public async Task<CollectionPresenter<Attachment>> GetAttachmentsAsync()
                {
                        // This stays null until the scheduled work assigns it.
                        CollectionPresenter<Attachment> result = null;

                        await
                                CustomTaskScheduler.Schedule(() =>
                                {
                                        var attachments = _productSTData.Attachments;
                                        attachments.LoadItems();
                                        var target = attachments.Select(attachment => new Attachment(attachment)).ToList();
                                        result = new CollectionPresenter<Attachment>(target);
                                });

                        return result;
                }

                public async Task<EditableFieldsPresenter> GetGenInfoFieldsAsync()
                {
                        EditableFieldsPresenter result = null;

                        await
                                CustomTaskScheduler.Schedule(() =>
                                {
                                        // If the product has no current general info, a new one is
                                        // created, so the presenter always has a collection to
                                        // work with.
                                        var genInfoCollection = _productSTData.CurrentGenInfo;

                                        if (genInfoCollection == null)
                                        {
                                                genInfoCollection = _productSTData.CreateGenInfo();
                                        }

                                        // An empty filter builder is passed, so no items are
                                        // excluded. Items are sorted by module type first and then
                                        // by group.
                                        genInfoCollection.LoadItems(new global::Ixritec.BusinessLayer.GeneralInfo.GenInfoCollectionFilterBuilder(), global::Ixritec.BusinessLayer.GeneralInfo.GenInfoSorting.ModuleType, global::Ixritec.BusinessLayer.GeneralInfo.GenInfoSorting.Group);
                                        var fieldGroups = _genInfoFieldRepository.GetGenInfoGroups(genInfoCollection, false);
                                        // The presenter is given this instance so that the edited
                                        // fields stay tied to this product's data.
                                        result = new EditableProductFieldsPresenter(fieldGroups, this);
                                });
                        
                        return result;
                }

                #endregion

                #region Class methods

                /// <summary>
                /// Create reads the business codelist values directly, not through
                /// CustomTaskScheduler, and is marked SchedulerInvocationRequired.
                /// </summary>
                [SchedulerInvocationRequired]
                internal static ProductSTData Create(
                    global::Ixritec.BusinessLayer.Products.ProductSTData productSTData)
                {
                        // Example: if only STCodelist3Value is set, STCodelist3Value returns a
                        // CodelistItem and the other eleven properties return null.
                        return new ProductSTData(productSTData)
                               {
                                       _sTCodelist1Value = productSTData.STCodelist1Value != null ? new CodelistItem(productSTData.STCodelist1Value) : null,
                                       _sTCodelist2Value = productSTData.STCodelist2Value != null ? new CodelistItem(productSTData.STCodelist2Value) : null,
                                       _sTCodelist3Value = productSTData.STCodelist3Value != null ? new CodelistItem(productSTData.STCodelist3Value) : null,
                                       _sTCodelist4Value = productSTData.STCodelist4Value != null ? new CodelistItem(productSTData.STCodelist4Value) : null,
                                       _sTCodelist5Value = productSTData.STCodelist5Value != null ? new CodelistItem(productSTData.STCodelist5Value) : null,
                                       _sTCodelist6Value = productSTData.STCodelist6Value != null ? new CodelistItem(productSTData.STCodelist6Value) : null,
                                       _sTCodelist7Value = productSTData.STCodelist7Value != null ? new CodelistItem(productSTData.STCodelist7Value) : null,
                                       _sTCodelist8Value = productSTData.STCodelist8Value != null ? new CodelistItem(productSTData.STCodelist8Value) : null,
                                       _sTCodelist9Value = productSTData.STCodelist9Value != null ? new CodelistItem(productSTData.STCodelist9Value) : null,
                                       _sTCodelist10Value = productSTData.STCodelist10Value != null ? new CodelistItem(productSTData.STCodelist10Value) : null,
                                       _sTCodelist11Value = productSTData.STCodelist11Value != null ? new CodelistItem(productSTData.STCodelist11Value) : null,
                                       _sTCodelist12Value = productSTData.STCodelist12Value != null ? new CodelistItem(productSTData.STCodelist12Value) : null
                               };
                }

                #endregion
        }
}
