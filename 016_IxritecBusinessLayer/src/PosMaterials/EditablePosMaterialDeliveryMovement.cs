/*
 * Holds an unsaved draft of a POS material movement for one customer activity, with header fields,
 * custom codelist and free fields, and a collection of line items. The constructor fixes customer,
 * activity and type, draws a GUID as a temporary id and sets a default proposed date.
 * Repositories, the item collection and the codelist value sets are created lazily on first use.
 * Save checks the user's permissions and then Validate before handing the whole object to the
 * movement repository. Print first writes the draft through the printing repository, then asks the
 * print engine for output keyed by the temporary GUID.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class EditablePosMaterialDeliveryMovement
	{


		private readonly Customer _customer;
		private readonly CustomerActivity _activity;
		/// <summary>
		/// Created with the movement type so the collection can decide which item kind each added
		/// product becomes.
		/// </summary>
		private readonly Lazy<EditablePosMaterialDeliveryMovementItemCollection> _deliveryItems;
		private readonly Lazy<PosMaterialMovementRepository> _posMaterialMovementRepository;
		private readonly Lazy<PosMaterialPrintingRepository> _posMaterialPrintingRepository;
		/// <summary>
		/// Generated once per instance, so each draft gets its own value; it is used as the
		/// ProdMoveID parameter when printing.
		/// </summary>
		private readonly string _posMaterialMovementInternalId;


		private readonly PosMaterialMovementType _type;


		/// <summary>
		/// Possible values for the six header codelists; each is loaded only when its
		/// PossibleValues property is first read, then kept for the life of this draft.
		/// </summary>
		private readonly Lazy<CodelistItemCollection> _codelist1Collection;
		private readonly Lazy<CodelistItemCollection> _codelist2Collection;
		private readonly Lazy<CodelistItemCollection> _codelist3Collection;
		private readonly Lazy<CodelistItemCollection> _codelist4Collection;
		private readonly Lazy<CodelistItemCollection> _codelist5Collection;
		private readonly Lazy<CodelistItemCollection> _codelist6Collection;

		internal EditablePosMaterialDeliveryMovement(Customer customer, CustomerActivity activity, PosMaterialMovementType type)
		{
			_customer = customer;
			_activity = activity;
			_type = type;

			// These are deferred, so a draft that is never saved, printed or given items creates
			// none of them.
			_posMaterialMovementRepository = new Lazy<PosMaterialMovementRepository>(() => new PosMaterialMovementRepository());
			_deliveryItems = new Lazy<EditablePosMaterialDeliveryMovementItemCollection>(() => new EditablePosMaterialDeliveryMovementItemCollection(type));
			_posMaterialPrintingRepository = new Lazy<PosMaterialPrintingRepository>(() => new PosMaterialPrintingRepository());
			_posMaterialMovementInternalId = Guid.NewGuid().ToString();

			_codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist1));
			_codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist2));
			_codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist3));
			_codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist4));
			_codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist5));
			_codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist6));
			// Request types default to the next day and all other types to today, both truncated
			// to midnight; for example, at 14:30 the request default is midnight at the start of
			// tomorrow. The field is written directly because the ProposedDate setter would throw
			// for non-request types.
			if (_type.Equals(PosMaterialMovementType.DeliveryRequest) || _type.Equals(PosMaterialMovementType.PickupRequest))
			{
				_proposedDate = CurrentDateTime.Instance.Get().Date.AddDays(1);
			}
			else
			{
				_proposedDate = CurrentDateTime.Instance.Get().Date;
			}
		}


		internal string TemporaryPosMaterialInternalId => _posMaterialMovementInternalId;

		internal static string StatusIdentifier => "Draft";

		public Customer Customer => _customer;

		public CustomerActivity Activity => _activity;

		public PosMaterialMovementType Type => _type;

		/// <summary>
		/// Assigned in the constructor before any setter call; after that, only request types may
		/// change it.
		/// </summary>
		private DateTime _proposedDate;
		public DateTime ProposedDate
		{
			get => _proposedDate;
			set
			{
				// Same rule as CanEditProposedDate: only DeliveryRequest and PickupRequest may
				// change the date, and other types keep the constructor's value of today.
				if (!CanEditProposedDate())
				{
					throw new InvalidOperationException("Cannot edit ProposedDate");
				}
				_proposedDate = value;
			}
		}

		public CodelistItemCollection Codelist1PossibleValues => _codelist1Collection.Value;

		public CodelistItemCollection Codelist2PossibleValues => _codelist2Collection.Value;

		public CodelistItemCollection Codelist3PossibleValues => _codelist3Collection.Value;

		public CodelistItemCollection Codelist4PossibleValues => _codelist4Collection.Value;

		public CodelistItemCollection Codelist5PossibleValues => _codelist5Collection.Value;

		public CodelistItemCollection Codelist6PossibleValues => _codelist6Collection.Value;

		public CodelistItem Codelist1Value { get; set; }

		public CodelistItem Codelist2Value { get; set; }

		public CodelistItem Codelist3Value { get; set; }

		public CodelistItem Codelist4Value { get; set; }

		public CodelistItem Codelist5Value { get; set; }

		public CodelistItem Codelist6Value { get; set; }

		public static string TextFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomText);

		public string TextField { get; set; }

		public static string IntegerFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomInteger);

		public int? IntegerField { get; set; }

		public static string DecimalFieldLabel =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomDecimal);

		public decimal? DecimalField { get; set; }

		public string Note { get; set; }

		public static string Codelist1Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist1);

		public static string Codelist2Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist2);

		public static string Codelist3Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist3);

		public static string Codelist4Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist4);

		public static string Codelist5Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist5);

		public static string Codelist6Label =>
			CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist6);

		/// <summary>
		/// Static and independent of any draft: it builds an id generator for the user's device and
		/// returns the next prefixed id for the product-move table.
		/// </summary>
		public static string GetFollowingPosMaterialMovementNumberForUser(User user)
		{
			var idGenerator = new DatabaseIdGenerator(user.Device);
			return idGenerator.GetNextTabIdWithPrefix(DatabaseTable.ProductMoveId);
		}

		public EditablePosMaterialDeliveryMovementItemCollection DeliveryItems =>
			_deliveryItems.Value;



		public bool CanEditProposedDate()
		{
			return Type.Equals(PosMaterialMovementType.PickupRequest) || Type.Equals(PosMaterialMovementType.DeliveryRequest);
		}

		/// <summary>
		/// Compares dates only, so a proposed date earlier today at any time passes while yesterday
		/// fails; the returned object collects failures, and its Result is what Save tests.
		/// </summary>
		public PosMaterialDeliveryMovementValidation Validate()
		{
			var validationResult = new PosMaterialDeliveryMovementValidation();
			if (ProposedDate.Date < CurrentDateTime.Instance.Get().Date)
			{
				validationResult.AddFailedValidation(new PosMaterialDeliveryMovementValidationResult(ValidationResultType.Error,
					PosMaterialDeliveryMovementValidationFailure.ProposedDateInThePastIsNotAllowed));
			}
			return validationResult;
		}

		/// <summary>
		/// Order matters: the permission check runs first and can throw before validation, then a
		/// failed validation throws, and only after both does the repository receive the draft.
		/// </summary>
		public PosMaterialMovement Save()
		{
			CheckIfUserHasPermissionToPerformDeliveryMovement();
			if (!Validate().Result)
			{
				throw new InvalidOperationException();
			}

			return _posMaterialMovementRepository.Value.SavePosMaterialDeliveryMovement(this, false, true);
		}

		public PrintFile Print(PosMaterialMovementGivePrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			// The print engine is given only the temporary GUID as ProdMoveID, not this object, so
			// the draft and its activity are first written through the printing repository.
			_posMaterialPrintingRepository.Value.Save(this, Activity);

			return new PrintFile(BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
				new PrintEngineParameter("ProdMoveID", _posMaterialMovementInternalId)), printTemplate, printEngineExportType, Customer);
		}

		/// <summary>
		/// Passes when either the with-serial or the without-serial permission is anything other
		/// than Disabled; only when both are Disabled does Save throw.
		/// </summary>
		private void CheckIfUserHasPermissionToPerformDeliveryMovement()
		{
			var isPermissionForMovementWithSerialNumberEnabled = Activity.User.Configuration
																		 .IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed !=
																	 PosMaterialMovementPermission.Disabled;
			var isPermissionForMovementWithoutSerialNumberEnabled = Activity.User.Configuration
																			.IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed !=
																		PosMaterialMovementPermission.Disabled;

			if (!isPermissionForMovementWithSerialNumberEnabled && !isPermissionForMovementWithoutSerialNumberEnabled)
			{
				throw new InvalidOperationException();
			}
		}
	}
}
