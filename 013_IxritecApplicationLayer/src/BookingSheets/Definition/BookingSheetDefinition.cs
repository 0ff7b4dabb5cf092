/*
 * Wraps a business-layer booking sheet definition for the application layer, passing its simple
 * properties straight through and deriving a sale status from the customer's booking sheet logs
 * and orders. Async methods run business-layer work inside CustomTaskScheduler.Schedule, assigning
 * results to locals inside the lambda that are read only after the await. GetDefinitionStatusAsync
 * depends on GetLastBookingSheetItemAsync, which picks between the last log and the last
 * non-cancelled order by creation date. SetNoSaleReasonAsync writes a log, raises
 * BookingSheetDefinitionStatusChanged and then updates BookingSheetsPresenter. Companion classes
 * wrap the additional-info fields, delivery dates and no-sale-reason validation results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.BookingSheets.Configurations;
using BookingSheetLog = Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog;
using BookingSheetOrder = Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrder;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using Product = Ixritec.ApplicationLayer.Products.Product;
using SalesTeam = Ixritec.ApplicationLayer.SalesTeams.SalesTeam;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
	/// <summary>
	/// Concrete subclasses implement InternalDispose and call InitBasePropeties to fill SalesTeam;
	/// until that call SalesTeam returns null.
	/// </summary>
	public abstract class BookingSheetDefinition
	{
		private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition _bookingSheetDefinition;
		private readonly Customer _customer;
		/// <summary>
		/// Set only by InitBasePropeties, and null when the business-layer definition has no sales
		/// team.
		/// </summary>
		private SalesTeam _salesTeam;
		/// <summary>
		/// Created lazily by GetBookingSheetConfigurationtConfiguration and then reused for the
		/// life of this object.
		/// </summary>
		private BookingSheetConfiguration _bookingSheetConfiguration;

		protected BookingSheetDefinition(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition, Customer customer)
		{
			_bookingSheetDefinition = bookingSheetDefinition;
			_customer = customer;
		}

		internal Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition BlBookingSheetDefinition
		{
			get
			{
				return _bookingSheetDefinition;
			}
		}

		internal Customer Customer
		{
			get
			{
				return _customer;
			}
		}

		public SalesTeam SalesTeam
		{
			get
			{
				return _salesTeam;
			}
		}

		/// <summary>
		/// Only checks whether the active deployment id has a value; the value itself is not
		/// inspected.
		/// </summary>
		public bool IsActiveDeployment
		{
			get
			{
				return _bookingSheetDefinition.ActiveDeploymentInternalId.HasValue;
			}
		}

		public string Name
		{
			get
			{
				return _bookingSheetDefinition.Name;
			}
		}

		public DateTime? ValidFrom
		{
			get
			{
				return _bookingSheetDefinition.ValidFrom;
			}
		}

		public DateTime? ValidTill
		{
			get
			{
				return _bookingSheetDefinition.ValidTill;
			}
		}

		public BookingSheetStatus Status
		{
			get
			{
				// A direct enum cast, so it depends on both layers' BookingSheetStatus having
				// matching underlying values; an unmatched value is returned as an unnamed enum
				// value, not an exception.
				return (Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetStatus)_bookingSheetDefinition.Status;
			}
		}

		public BookingSheetType Type
		{
			get
			{
				// Same cast rule as Status: both BookingSheetType enums must share underlying
				// values.
				return (Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetType)_bookingSheetDefinition.Type;
			}
		}

		public bool SignatureRequired
		{
			get
			{
				return _bookingSheetDefinition.SignatureRequired;
			}
		}

		public int BookingSheetDefinitionInternalId
		{
			get
			{
				return _bookingSheetDefinition.BookingSheetDefinitionInternalId;
			}
		}

		public bool Enabled
		{
			get
			{
				return _bookingSheetDefinition.Enabled;
			}
		}

		public string DisabledMessage
		{
			get
			{
				return _bookingSheetDefinition.DisabledMessage;
			}
		}

		/// <summary>
		/// Reading this property creates the configuration on first access.
		/// </summary>
		internal BookingSheetConfiguration Configuration
		{
			get
			{
				return GetBookingSheetConfigurationtConfiguration();
			}
		}

		/// <summary>
		/// Going through CreateAsync also marks the definition as not new in
		/// BookingSheetsPresenter, so opening the additional info has that side effect.
		/// </summary>
		public async Task<BookingSheetDefinitionAdditionalInfo> GetAdditionalInfoAsync()
		{
			return await BookingSheetDefinitionAdditionalInfo.CreateAsync(this._bookingSheetDefinition);
		}
	
		/// <summary>
		/// Resolves the status in order: New when the definition is new and highlighting is on;
		/// otherwise from the latest log or order, giving NotSold for a log, Suggested or Confirmed
		/// for an order, and None when neither exists. For example, IsNew true with highlighting
		/// off skips New and falls through to the item lookup.
		/// </summary>
		public async Task<BookingSheetDefinitionStatus> GetDefinitionStatusAsync()
		{
			var result = BookingSheetDefinitionStatus.None;

			// The highlight flag is awaited on every call, even when the definition is not new.
			var isHighlightOn = await this.Configuration.GetAreHighlightNewBookingSheetsAsync();

			if (_bookingSheetDefinition.IsNew && isHighlightOn)
			{
				result = BookingSheetDefinitionStatus.New;
			}
			else
			{
				// Only reached when New does not apply, so a new highlighted definition never
				// queries logs or orders.
				var lastBookingSheetItem = await this.GetLastBookingSheetItemAsync();

				if (lastBookingSheetItem != null)
				{
					if (lastBookingSheetItem.BookingSheetItemType == BookingSheetItemType.BookingSheetLog)
					{
						result = BookingSheetDefinitionStatus.NotSold;
					}
					else
					{
						// The cast relies on GetLastBookingSheetItemAsync returning only logs or
						// orders, so any item that is not a log is an order.
						var lastBookingSheetOrder = (BookingSheetOrder)lastBookingSheetItem;

						// Suggested and FinalSuggested orders count as Suggested; every other order
						// type, including Official, counts as Confirmed.
						if (lastBookingSheetOrder.Type == BookingSheetOrderType.Suggested || lastBookingSheetOrder.Type == BookingSheetOrderType.FinalSuggested)
						{
							result =  BookingSheetDefinitionStatus.Suggested;
						}
						else
						{
							result =  BookingSheetDefinitionStatus.Confirmed;
						}
					}
				}
			}
				
			return result;
		}

		/// <summary>
		/// The list is filled inside the scheduled lambda and wrapped only after the await, so the
		/// presenter receives every attachment loaded.
		/// </summary>
		public async Task<CollectionPresenter<BookingSheetAttachment>> GetAttachmentsAsync()
		{ 
			var attachments = new List<BookingSheetAttachment>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var blBookingSheetAttachments = this._bookingSheetDefinition.BookingSheetAttachments;
				// The collection is loaded before it is enumerated; the foreach reads only what
				// LoadItems brought in.
				blBookingSheetAttachments.LoadItems();

				foreach (var blBookingSheetAttachment in blBookingSheetAttachments)
				{
					attachments.Add(new BookingSheetAttachment(blBookingSheetAttachment));
				}
			});

			return new CollectionPresenter<BookingSheetAttachment>(attachments);
		}

		/// <summary>
		/// Follows the same pattern as GetAttachmentsAsync: load on the scheduler, wrap each
		/// business product, then build the presenter.
		/// </summary>
		public async Task<CollectionPresenter<Product>> GetAvailableIncentiveProductsAsync()
		{
			var products = new List<Product>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var productCollection = this._bookingSheetDefinition.AvailableIncentiveProducts;
				productCollection.LoadItems();

				foreach(var product in productCollection)
				{
					products.Add(new Product(product));
				}
			});

			return new CollectionPresenter<Product>(products);
		}

		public async Task<bool> GetSomeProductsRemovedBasedOnPackagesSetupAsync()
		{
			var result = false;

			// The flag is read on the scheduler, like the other business-layer reads in this
			// class.
			await CustomTaskScheduler.Schedule(() =>
			{
				result = _bookingSheetDefinition.SomeProductsRemovedBasedOnPackagesSetup;
			});

			return result;
		}

		/// <summary>
		/// The codelist is static on the business-layer class, so every definition offers the same
		/// no-sale reasons; only the read is scheduled, and the conversion to presenter items
		/// happens afterwards.
		/// </summary>
		public async Task<CollectionPresenter<CodelistItem>> GetAvailableNoSaleReasonsAsync()
		{
			CodelistItemCollection noSaleReasonCollection = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				noSaleReasonCollection = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.NoSaleReasonPossibleValues;
			});

			return await noSaleReasonCollection.GetCodelistValuesAsync();
		}

		/// <summary>
		/// Validates against the session's current customer activity and collects only the failed
		/// validations, so an empty presenter means the no-sale reason passed every check.
		/// </summary>
		public async Task<CollectionPresenter<BookingSheetNoSaleReasonValidationResult>> ValidateAsync()
		{
			var failedValidation = new List<BookingSheetNoSaleReasonValidationResult>();
			BookingSheetNoSaleReasonValidation bookingSheetNoSaleReasonValidation = null;

			// The activity is captured before scheduling, so validation uses the activity that was
			// current when the call started.
			var customerActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

			await CustomTaskScheduler.Schedule(() =>
			{
				bookingSheetNoSaleReasonValidation = _bookingSheetDefinition.ValidateNoSaleReason(customerActivity.CustomerActivityBl);

				foreach (var failedValidationResult in bookingSheetNoSaleReasonValidation.FailedValidations)
				{
					failedValidation.Add(new BookingSheetNoSaleReasonValidationResult(failedValidationResult));
				}
			});

			return new CollectionPresenter<BookingSheetNoSaleReasonValidationResult>(failedValidation);
		}

		/// <summary>
		/// Order matters here: the log is written on the scheduler first, then the status event is
		/// raised, the presenter is updated with the new log, and finally the definition is marked
		/// as not new. Handlers that recompute status can therefore find the new log, which makes
		/// GetDefinitionStatusAsync report NotSold unless a later order exists.
		/// </summary>
		public async Task<BookingSheetLog> SetNoSaleReasonAsync(CodelistItem noSaleReason)
		{
			var activityOnWhichToSetNoSaleReason = ApplicationSessionContext.Instance.CurrentCustomerActivity;
			BookingSheetLog bookingSheetLog = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				// The reason is recorded against the business-layer activity captured above, not
				// against whatever activity is current after the await.
				var blBookingSheetLog = _bookingSheetDefinition.SetNoSaleReason(noSaleReason.BlCodelistItem, activityOnWhichToSetNoSaleReason.CustomerActivityBl);
				bookingSheetLog = BookingSheetLog.Create(blBookingSheetLog, this.Customer);
			});

			this.OnBookingSheetDefinitionStatusChanged();
			BookingSheetsPresenter.SetNoSaleReason(bookingSheetLog);
			await BookingSheetsPresenter.SetAsNotNewAsync(this.BlBookingSheetDefinition);
			return bookingSheetLog;
		}

		/// <summary>
		/// Loads the last log and the last order one after the other, then returns whichever has
		/// the later CreationDate, or null when both are absent. For example, a log at 10:00 and an
		/// order at 11:00 return the order; on an equal date the log wins, because it is added
		/// first and OrderByDescending keeps input order for ties.
		/// </summary>
		public async Task<BookingSheetItem> GetLastBookingSheetItemAsync()
		{
			var result = new List<BookingSheetItem>();

			var bookingSheetLog = await this.GetLastBookingSheetLogAsync();

			var bookingSheetOrder = await this.GetLastBookingSheetOrderAsync();

			if (bookingSheetLog != null)
			{
				result.Add(bookingSheetLog);
			}

			if (bookingSheetOrder != null)
			{
				result.Add(bookingSheetOrder);
			}

			return result.OrderByDescending(x => 
			{
				return x.CreationDate;
			}).FirstOrDefault();
		}

		/// <summary>
		/// Unlike GetLastBookingSheetLogAsync, this also filters by the current activity, so it
		/// returns null when no reason was logged for this definition on the activity in progress.
		/// </summary>
		public async Task<BookingSheetLog> GetNoSaleReasonAsync()
		{
			var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
			var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
			BookingSheetLog bookingSheetLog = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				// Only logs visible to the current user are loaded, and the filter narrows them to
				// this definition and this activity before FirstOrDefault.
				var blBookingSheetLogs = this.Customer.GetBookingSheetLogs(user);
				var bookingSheetLogFilterBuilder = new BookingSheetLogCollectionFilterBuilder();
				bookingSheetLogFilterBuilder.FilterBookingSheetLogsWithDefinition(new BusinessLayer.BookingSheets.Definition.BookingSheetDefinition[]{this._bookingSheetDefinition});
				bookingSheetLogFilterBuilder.FilterBookingSheetLogsCreatedOnActivity(activity.CustomerActivityBl);
				blBookingSheetLogs.LoadItems(bookingSheetLogFilterBuilder);

				var blBookingSheetLog = blBookingSheetLogs.FirstOrDefault();

				if (blBookingSheetLog != null)
				{
					bookingSheetLog = BookingSheetLog.Create(blBookingSheetLog, this.Customer);
				}
			});
			return bookingSheetLog;
		}

		/// <summary>
		/// Within this class the event is raised only by SetNoSaleReasonAsync; the null check skips
		/// raising it when there are no subscribers.
		/// </summary>
		internal void OnBookingSheetDefinitionStatusChanged()
		{
			if (this.BookingSheetDefinitionStatusChanged != null)
			{
				this.BookingSheetDefinitionStatusChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Wraps the business-layer sales team once; later changes to it are not reflected until
		/// this is called again.
		/// </summary>
		protected void InitBasePropeties()
		{
			this._salesTeam = this._bookingSheetDefinition.SalesTeam == null ? null : new SalesTeam(this._bookingSheetDefinition.SalesTeam);
		}

		/// <summary>
		/// Creates the configuration on the first call, passing this definition to it, and returns
		/// the cached instance on later calls.
		/// </summary>
		private BookingSheetConfiguration GetBookingSheetConfigurationtConfiguration()
		{
			if (_bookingSheetConfiguration == null)
			{
				_bookingSheetConfiguration = new BookingSheetConfiguration(this);
			}
			return _bookingSheetConfiguration;
		}

		/// <summary>
		/// Finds the first log for this definition on the current activity, removes it from the
		/// loaded collection, and returns a wrapper built from the removed business object; it
		/// returns null when there is nothing to remove.
		/// </summary>
		internal async Task<BookingSheetLog> RemoveLastBookingSheetLogOnCurrentActivityAsync()
		{
			var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
			var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
			BookingSheetLog result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				// Logs come through the activity's own customer, not through the Customer field
				// used by the other lookups.
				var blBookingSheetLogs = activity.CustomerActivityBl.Customer.GetBookingSheetLogs(user);
				var bookingSheetLogFilterBuilder = new BookingSheetLogCollectionFilterBuilder();
				bookingSheetLogFilterBuilder.FilterBookingSheetLogsCreatedOnActivity(activity.CustomerActivityBl);
				bookingSheetLogFilterBuilder.FilterBookingSheetLogsWithDefinition(new BusinessLayer.BookingSheets.Definition.BookingSheetDefinition[]{this._bookingSheetDefinition});					
				blBookingSheetLogs.LoadItems(bookingSheetLogFilterBuilder);

				var blBookingSheetLog = blBookingSheetLogs.FirstOrDefault();

				if(blBookingSheetLog != null)
				{
					// The wrapper is created after removal from the same business object, so the
					// caller still gets the removed log's data.
					blBookingSheetLogs.RemoveBookingSheetLog(blBookingSheetLog);
					result = Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog.Create(blBookingSheetLog, Customer);
				}
			});

			return result;
		}

		/// <summary>
		/// Not filtered by activity, so the log found may come from any activity; which log counts
		/// as first depends on the order in which LoadItems returns them.
		/// </summary>
		private async Task<BookingSheetLog> GetLastBookingSheetLogAsync()
		{
			var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
			BookingSheetLog result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				var blBookingSheetLogs = this.Customer.GetBookingSheetLogs(user);
				var bookingSheetLogFilterBuilder = new BookingSheetLogCollectionFilterBuilder();
				bookingSheetLogFilterBuilder.FilterBookingSheetLogsWithDefinition(new BusinessLayer.BookingSheets.Definition.BookingSheetDefinition[]{this._bookingSheetDefinition});
				blBookingSheetLogs.LoadItems(bookingSheetLogFilterBuilder);

				var blBookingSheetLog = blBookingSheetLogs.FirstOrDefault();

				if (blBookingSheetLog != null)
				{
					result = Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetLog.Create(blBookingSheetLog, Customer);
				}
			});
			return result;
		}

		/// <summary>
		/// Cancelled orders are filtered out, so a cancelled order never counts as the last sale
		/// for status purposes.
		/// </summary>
		private async Task<BookingSheetOrder> GetLastBookingSheetOrderAsync()
		{
			var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
			BookingSheetOrder result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				var blBookingSheetOrders = this.Customer.GetBookingSheetOrders(user);
				var bookingSheetFilterBuilder = new BookingSheetOrderCollectionFilterBuilder();
				bookingSheetFilterBuilder.FilterBookingSheetOrdersWithDefinition(new  BusinessLayer.BookingSheets.Definition.BookingSheetDefinition[]{this._bookingSheetDefinition});
				bookingSheetFilterBuilder.FilterNotCancelledBookingSheetOders();
				blBookingSheetOrders.LoadItems(bookingSheetFilterBuilder);

				var blBookingSheetOrder = blBookingSheetOrders.FirstOrDefault();
	
				if (blBookingSheetOrder != null)
				{
					result = CreateBookingSheetOrder(blBookingSheetOrder);
				}
			});
			return result;
		}

		/// <summary>
		/// Maps each business-layer order type to its matching application wrapper, and each cast
		/// must fit the runtime type. Any type not listed throws NotImplementedException, which
		/// then surfaces from GetLastBookingSheetOrderAsync and from the status methods above it.
		/// </summary>
		private BookingSheetOrder CreateBookingSheetOrder(Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder bookingSheetOrder)
		{
			switch (bookingSheetOrder.Type)
			{
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested:
					return Ixritec.ApplicationLayer.BookingSheets.Order.SuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder)bookingSheetOrder, Customer);
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalSuggested:
					return Ixritec.ApplicationLayer.BookingSheets.Order.FinalSuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalSuggestedBookingSheetOrder)bookingSheetOrder, Customer);
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.ConfirmedSuggested:
					return Ixritec.ApplicationLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, Customer);
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalConfirmedSuggested:
					return Ixritec.ApplicationLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, Customer);
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.Official:
					return Ixritec.ApplicationLayer.BookingSheets.Order.OfficialBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder)bookingSheetOrder, Customer);
				case BusinessLayer.BookingSheets.Definition.BookingSheetType.FinalOfficial:
					return Ixritec.ApplicationLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder.Create((BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder)bookingSheetOrder, Customer);
				default:
					throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// Raised with EventArgs.Empty; subscribers get no detail and must query the definition
		/// again.
		/// </summary>
		public event EventHandler BookingSheetDefinitionStatusChanged;
		/// <summary>
		/// Each concrete subclass provides this; being internal, it can only be called from inside
		/// this assembly.
		/// </summary>
		internal abstract void InternalDispose();
	}

	/// <summary>
	/// Codelist values and labels are copied once at construction, while the text, integer, decimal
	/// and note properties are read from the business object on every get.
	/// </summary>
	public class BookingSheetDefinitionAdditionalInfo
	{
		private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition _bookingSheetDefinition;
		private readonly CodelistItem _codelist1Value;
		private readonly CodelistItem _codelist2Value;
		private readonly CodelistItem _codelist3Value;
		private readonly CodelistItem _codelist4Value;
		private readonly CodelistItem _codelist5Value;
		private readonly CodelistItem _codelist6Value;
		private readonly string _codelist1Label;
		private readonly string _codelist2Label;
		private readonly string _codelist3Label;
		private readonly string _codelist4Label;
		private readonly string _codelist5Label;
		private readonly string _codelist6Label;
		private readonly string _textField1Label;
		private readonly string _textField2Label;
		private readonly string _integerField1Label;
		private readonly string _integerField2Label;
		private readonly string _decimalField1Label;
		private readonly string _decimalField2Label;

		/// <summary>
		/// Private, so instances are built only through CreateAsync, which runs this constructor on
		/// the scheduler.
		/// </summary>
		private BookingSheetDefinitionAdditionalInfo(BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition)
		{
			_bookingSheetDefinition = bookingSheetDefinition;

			// A null business codelist value stays null instead of being wrapped; the same rule
			// applies to all six values.
			_codelist1Value = _bookingSheetDefinition.Codelist1Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist1Value);
			_codelist2Value = _bookingSheetDefinition.Codelist2Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist2Value);
			_codelist3Value = _bookingSheetDefinition.Codelist3Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist3Value);
			_codelist4Value = _bookingSheetDefinition.Codelist4Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist4Value);
			_codelist5Value = _bookingSheetDefinition.Codelist5Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist5Value);
			_codelist6Value = _bookingSheetDefinition.Codelist6Value == null ? null : new CodelistItem(_bookingSheetDefinition.Codelist6Value);

			// Labels are static on the business-layer class, so every instance gets the same label
			// text.
			_codelist1Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist1Label;
			_codelist2Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist2Label;
			_codelist3Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist3Label;
			_codelist4Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist4Label;
			_codelist5Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist5Label;
			_codelist6Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.Codelist6Label;

			_textField1Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.TextField1Label;
			_textField2Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.TextField2Label;
			_integerField1Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.IntegerField1Label;
			_integerField2Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.IntegerField2Label;
			_decimalField1Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.DecimalField1Label;
			_decimalField2Label = BusinessLayer.BookingSheets.Definition.BookingSheetDefinition.DecimalField2Label;
		}

		public CodelistItem Codelist1Value
		{
			get
			{
				return _codelist1Value;
			}
		}

		public CodelistItem Codelist2Value
		{
			get
			{
				return _codelist2Value;
			}
		}

		public CodelistItem Codelist3Value
		{
			get
			{
				return _codelist3Value;
			}
		}

		public CodelistItem Codelist4Value
		{
			get
			{
				return _codelist4Value;
			}
		}

		public CodelistItem Codelist5Value
		{
			get
			{
				return _codelist5Value;
			}
		}

		public CodelistItem Codelist6Value
		{
			get
			{
				return _codelist6Value;
			}
		}

		public string Codelist1Label
		{
			get
			{
				return _codelist1Label;
			}
		}

		public string Codelist2Label
		{
			get
			{
				return _codelist2Label;
			}
		}

		public string Codelist3Label
		{
			get
			{
				return _codelist3Label;
			}
		}

		public string Codelist4Label
		{
			get
			{
				return _codelist4Label;
			}
		}

		public string Codelist5Label
		{
			get
			{
				return _codelist5Label;
			}
		}

		public string Codelist6Label
		{
			get
			{
				return _codelist6Label;
			}
		}

		public string TextField1Label
		{
			get
			{
				return _textField1Label;
			}
		}

		public string TextField2Label
		{
			get
			{
				return _textField2Label;
			}
		}

		public string IntegerField1Label
		{
			get
			{
				return _integerField1Label;
			}
		}

		public string IntegerField2Label
		{
			get
			{
				return _integerField2Label;
			}
		}

		public string DecimalField1Label
		{
			get
			{
				return _decimalField1Label;
			}
		}

		public string DecimalField2Label
		{
			get
			{
				return _decimalField2Label;
			}
		}

		/// <summary>
		/// Declares at most 14 digits in total with at most 4 after the decimal point, for example
		/// 1234567890.1234; the getter itself does not enforce this.
		/// </summary>
		[Ixritec.ApplicationLayer.Core.Attributes.MaxCountOfDigits(14)]
		[Ixritec.ApplicationLayer.Core.Attributes.MaxCountOfDecimalPlaces(4)]
		public decimal? DecimalField
		{
			get
			{
				return _bookingSheetDefinition.DecimalField;
			}
		}

		[Ixritec.ApplicationLayer.Core.Attributes.MaxCountOfDigits(14)]
		[Ixritec.ApplicationLayer.Core.Attributes.MaxCountOfDecimalPlaces(4)]
		public decimal? DecimalField2
		{
			get
			{
				return _bookingSheetDefinition.DecimalField2;
			}
		}

		/// <summary>
		/// Declares a maximum length of 128 characters; the value is passed through unchanged.
		/// </summary>
		[System.ComponentModel.DataAnnotations.StringLength(128)]
		public string TextField
		{
			get
			{
				return _bookingSheetDefinition.TextField;
			}
		}

		[System.ComponentModel.DataAnnotations.StringLength(128)]
		public string TextField2
		{
			get
			{
				return _bookingSheetDefinition.TextField2;
			}
		}

		/// <summary>
		/// Passes the nullable integer through as is, so null means the field is unset.
		/// </summary>
		public int? IntegerField
		{
			get
			{
				return _bookingSheetDefinition.IntegerField;
			}
		}

		public int? IntegerField2
		{
			get
			{
				return _bookingSheetDefinition.IntegerField2;
			}
		}

		public string Note
		{
			get
			{
				return _bookingSheetDefinition.Note;
			}
		}

		/// <summary>
		/// Builds the snapshot on the scheduler and then marks the definition as not new, so simply
		/// requesting the additional info clears its new flag in BookingSheetsPresenter.
		/// </summary>
		internal static async Task<BookingSheetDefinitionAdditionalInfo> CreateAsync(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition)
		{
			BookingSheetDefinitionAdditionalInfo result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				result = new BookingSheetDefinitionAdditionalInfo(bookingSheetDefinition);
			});

			await BookingSheetsPresenter.SetAsNotNewAsync(bookingSheetDefinition);
			return result;
		}
	}

	/// <summary>
	/// A thin wrapper whose Date passes a null business-layer date through unchanged.
	/// </summary>
	public class BookingSheetDeliveryDateDefinition
	{
		private readonly Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDeliveryDateDefinition _bookingSheetDeliveryDateDefinition;

		internal BookingSheetDeliveryDateDefinition(BusinessLayer.BookingSheets.Definition.BookingSheetDeliveryDateDefinition bookingSheetDeliveryDateDefinition)
		{
			_bookingSheetDeliveryDateDefinition = bookingSheetDeliveryDateDefinition;
		}

		public DateTime? Date
		{
			get
			{
				return this._bookingSheetDeliveryDateDefinition.Date;
			}
		}
	}

	/// <summary>
	/// Both values are converted by enum casts at construction and exposed read-only, so the
	/// layers' enums must share underlying values.
	/// </summary>
	public class BookingSheetNoSaleReasonValidationResult
	{
		internal BookingSheetNoSaleReasonValidationResult(Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetNoSaleReasonResult bookingSheetNoSaleReasonValidationResult)
		{
			this.Type = (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)bookingSheetNoSaleReasonValidationResult.Type;
			this.Identification = (Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetNoSaleReasonFailure)bookingSheetNoSaleReasonValidationResult.Identification;
		}

		public Ixritec.ApplicationLayer.Infrastructure.ValidationResultType Type { get; }

		public BookingSheetNoSaleReasonFailure Identification { get; }
	}
}
