/*
 * Loads one row from ProdMove by its internal id and exposes it as a material movement with
 * read-only properties. Scalar columns are copied into properties when the row is read. The user,
 * customer, activity, trip and six codelist items are each wrapped in a Lazy, so each is fetched
 * only on first access. The constructor reads the row before it creates the item collection and
 * printing repository lazies. Both Print overloads save printing data through the repository
 * before the print engine renders the template. The static label properties supply the captions
 * for the custom fields.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class PosMaterialMovement
	{
		/// <summary>
		/// Returns at most one row; FillFieldsFromDataReader reads columns by these aliases, so
		/// renaming an alias means changing the matching Get...Value call.
		/// </summary>
		private const string SqlStatement = @"
         select ProdMove.PM_TID as PosMaterialMovementId,
                ProdMove.PM_IntType as IntType,
                ProdMove.PM_ID as Id,
                ProdMove.PM_Date as Date,
                ProdMove.PM_ProposedDate as ProposedDate,
                ProdMove.PM_CL1 as ItemCL1,
                ProdMove.PM_CL2 as ItemCL2,
                ProdMove.PM_CL3 as ItemCL3,
                ProdMove.PM_CL4 as ItemCL4,
                ProdMove.PM_CL5 as ItemCL5,
                ProdMove.PM_CL6 as ItemCL6,
                ProdMove.PM_TReserved as TReserved,
                ProdMove.PM_LReserved as LReserved,
                ProdMove.PM_NReserved as NReserved,
                ProdMove.PM_Note as Note,
                ProdMove.CUS_ID as CustomerId,
                ProdMove.USR_ID as UserId,
                ProdMove.APP_ID as ActivityId,
                ProdMove.TRIP_ID as TripId
         from ProdMove
         where PM_TID = @pm_tid";

		/// <summary>
		/// Created at the end of the constructor; the item collection receives this instance and is
		/// built only when PosMaterialMovementItems is first read.
		/// </summary>
		private readonly Lazy<PosMaterialMovementItemCollection> _posMaterialMovementItemCollection;
		private readonly Lazy<PosMaterialPrintingRepository> _posMaterialPrintingRepository;

		/// <summary>
		/// Not readonly because FillFieldsFromDataReader assigns them, with closures that capture
		/// the ids read from the row.
		/// </summary>
		private Lazy<CustomerActivity> _activity;
		private Lazy<Customer> _customer;
		private Lazy<User> _user;
		private Lazy<Trip> _trip;

		/// <summary>
		/// One slot per ItemCLn column; a null key in the row gives a null item without any lookup.
		/// </summary>
		private Lazy<CodelistItem> _codelistItem1;
		private Lazy<CodelistItem> _codelistItem2;
		private Lazy<CodelistItem> _codelistItem3;
		private Lazy<CodelistItem> _codelistItem4;
		private Lazy<CodelistItem> _codelistItem5;
		private Lazy<CodelistItem> _codelistItem6;

		internal PosMaterialMovement(int posMaterialMovementId)
		{
			// The row is disposed when the using block ends, so every value needed later is copied
			// into properties or captured locals before that.
			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("pm_tid", posMaterialMovementId)))
			{
				if (dataReaderRow == null)
				{
					// A missing row stops construction, so every instance stands for a record that
					// was actually read.
					throw new RecordNotFoundException();
				}
				FillFieldsFromDataReader(dataReaderRow);
			}

			_posMaterialMovementItemCollection = new Lazy<PosMaterialMovementItemCollection>(() => new PosMaterialMovementItemCollection(this));
			_posMaterialPrintingRepository = new Lazy<PosMaterialPrintingRepository>(() => new PosMaterialPrintingRepository());
		}

		public PosMaterialMovementType Type { get; private set; }

		public int PosMaterialMovementInternalId { get; private set; }

		public string Id { get; private set; }

		public User User => _user.Value;

		public Customer Customer => _customer.Value;

		public CustomerActivity Activity => _activity.Value;

		public DateTime CreatedDate { get; private set; }

		public DateTime? ProposedDate { get; private set; }

		public CodelistItem Codelist1Value => _codelistItem1.Value;

		public CodelistItem Codelist2Value => _codelistItem2.Value;

		public CodelistItem Codelist3Value => _codelistItem3.Value;

		public CodelistItem Codelist4Value => _codelistItem4.Value;

		public CodelistItem Codelist5Value => _codelistItem5.Value;

		public CodelistItem Codelist6Value => _codelistItem6.Value;

		public string TextField { get; private set; }

		public int? IntegerField { get; private set; }

		public decimal? DecimalField { get; private set; }

		public string Note { get; private set; }

		public PosMaterialMovementItemCollection PosMaterialMovementItems => _posMaterialMovementItemCollection.Value;

		public Trip Trip => _trip.Value;

		public static string TextFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomText); }
		}

		public static string IntegerFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomInteger); }
		}


		public static string DecimalFieldLabel
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomDecimal); }
		}

		public static string Codelist1Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist1); }
		}

		public static string Codelist2Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist2); }
		}

		public static string Codelist3Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist3); }
		}

		public static string Codelist4Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist4); }
		}

		public static string Codelist5Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist5); }
		}

		public static string Codelist6Label
		{
			get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist6); }
		}

		/// <summary>
		/// Fixed status text for movements, visible only inside the business layer.
		/// </summary>
		internal static string StatusIdentifier
		{
			get { return "Created"; }
		}

		/// <summary>
		/// Save runs first because the print engine gets only the internal id as ProdMoveID and
		/// renders from stored data. Reading Activity here loads the CustomerActivity, or yields
		/// null when the row had no ActivityId. Customer is loaded in the same way and passed on to
		/// the PrintFile.
		/// </summary>
		public PrintFile Print(PosMaterialMovementGivePrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			_posMaterialPrintingRepository.Value.Save(this, Activity);

			var fileBytes = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
				new PrintEngineParameter("ProdMoveID", PosMaterialMovementInternalId));

			return new PrintFile(fileBytes, printTemplate, printEngineExportType, Customer);
		}

		/// <summary>
		/// Same save-then-render sequence as the give overload; only the template type differs.
		/// </summary>
		public PrintFile Print(PosMaterialMovementTakePrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			_posMaterialPrintingRepository.Value.Save(this, Activity);

			var fileBytes = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
				new PrintEngineParameter("ProdMoveID", PosMaterialMovementInternalId));

			return new PrintFile(fileBytes, printTemplate, printEngineExportType, Customer);
		}

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			// A NULL id becomes 0 rather than null, so PosMaterialMovementInternalId is never
			// null.
			PosMaterialMovementInternalId = dataReaderRow.GetIntValue("PosMaterialMovementId") ?? 0;
			Id = dataReaderRow.GetStringValue("Id", true);
			// A NULL date becomes DateTime.MinValue, while ProposedDate stays nullable and keeps
			// NULL as null.
			CreatedDate = dataReaderRow.GetDateTimeValue("Date") ?? DateTime.MinValue;
			ProposedDate = dataReaderRow.GetDateTimeValue("ProposedDate");

			// Ids are copied into locals so the lambdas capture plain values and never touch the
			// reader after it is disposed; a null id makes the Lazy return null instead of
			// querying.
			var activityId = dataReaderRow.GetIntValue("ActivityId");
			_activity = new Lazy<CustomerActivity>(() => activityId == null ? null : new CustomerActivity(activityId.Value));

			var customerId = dataReaderRow.GetIntValue("CustomerId");
			_customer = new Lazy<Customer>(() => customerId == null ? null : new Customer(customerId.Value));

			var userId = dataReaderRow.GetIntValue("UserId");
			_user = new Lazy<User>(() => userId == null ? null : new User(userId.Value));

			var intTypeConverter = new PosMaterialMovementTypeToDbValueConverter();
			// PM_IntType holds a string identifier; the same converter turns types back into
			// identifiers in the filter builder.
			Type = intTypeConverter.Convert(dataReaderRow.GetStringValue("IntType", true));

			var tripId = dataReaderRow.GetIntValue("TripId");
			_trip = new Lazy<Trip>(() => tripId == null ? null : new Trip(tripId.Value));

			// The reserved text, integer and decimal columns back the custom fields whose captions
			// come from TextFieldLabel, IntegerFieldLabel and DecimalFieldLabel.
			TextField = dataReaderRow.GetStringValue("TReserved", true);
			IntegerField = dataReaderRow.GetIntValue("LReserved");
			DecimalField = dataReaderRow.GetDecimalValue("NReserved");

			var codelist1Key = dataReaderRow.GetIntValue("ItemCL1");
			var codelist2Key = dataReaderRow.GetIntValue("ItemCL2");
			var codelist3Key = dataReaderRow.GetIntValue("ItemCL3");
			var codelist4Key = dataReaderRow.GetIntValue("ItemCL4");
			var codelist5Key = dataReaderRow.GetIntValue("ItemCL5");
			var codelist6Key = dataReaderRow.GetIntValue("ItemCL6");

			// Each slot is resolved in its own codelist, so the same key in ItemCL1 and in ItemCL2
			// can resolve to different items.
			_codelistItem1 = new Lazy<CodelistItem>(() => codelist1Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist1, codelist1Key.Value));

			_codelistItem2 = new Lazy<CodelistItem>(() => codelist2Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist2, codelist2Key.Value));

			_codelistItem3 = new Lazy<CodelistItem>(() => codelist3Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist3, codelist3Key.Value));

			_codelistItem4 = new Lazy<CodelistItem>(() => codelist4Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist4, codelist4Key.Value));

			_codelistItem5 = new Lazy<CodelistItem>(() => codelist5Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist5, codelist5Key.Value));

			_codelistItem6 = new Lazy<CodelistItem>(() => codelist6Key == null
				? null
				: CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementCodelist6, codelist6Key.Value));

			Note = dataReaderRow.GetStringValue("Note", true);
		}
	}
}
