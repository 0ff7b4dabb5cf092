/*
 * Loads one booking sheet definition by id, as seen by a given customer and user, and exposes its
 * columns as properties. The constructor runs one query whose result feeds
 * fillFieldsFromDataReader. Codelist items, the cost center, incentive products and attachments
 * are wrapped in Lazy objects, so their lookups wait until first read. The same instance is handed
 * to its repository, its collections and the log and order filters, which tie them back to this
 * sheet. Setting IsNew writes the seen flag back through the repository, and SetNoSaleReason saves
 * a no-sale reason only after ValidateNoSaleReason passes for the given activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.BookingSheets.Definition.Repository;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Activities;
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
	public class BookingSheetDefinition
	{
		/// <summary>
		/// Returns the sheet's own columns plus two values that depend on the caller. IsNew negates
		/// the BookingSheetUsage seen flag for this user and customer and falls back to 1 when no
		/// usage row exists, so a sheet never opened reads as new. ActiveDeployment is a left join
		/// limited to this customer and to a window compared by date only, with null bounds treated
		/// as open. A deployment valid until yesterday therefore gives a null
		/// ActiveDeploymentInternalId, and one valid until today still matches.
		/// </summary>
		private const string BookingSheetStatement = @"
         select BookingSheet.BS_ID as BookingSheetInternalId,
                BookingSheet.BS_Name as Name,
                BookingSheet.ST_ID as SalesTeamId,
                BookingSheet.BS_ValidFrom as ValidFrom,
                BookingSheet.BS_ValidTill as ValidTill,
                BookingSheet.BS_Status as Status,
                BookingSheet.BS_IntType as IntType, 
                BookingSheet.BS_CL1 as Codelist1,
                BookingSheet.BS_CL2 as Codelist2,
                BookingSheet.BS_CL3 as Codelist3,
                BookingSheet.BS_CL4 as Codelist4,
                BookingSheet.BS_CL5 as Codelist5,
                BookingSheet.BS_CL6 as Codelist6,
                BookingSheet.BS_TReserved as TextField,
                BookingSheet.BS_LReserved as IntegerField,
                BookingSheet.BS_NReserved as DecimalField,
                BookingSheet.BS_TReserved2 as TextField2,
                BookingSheet.BS_LReserved2 as IntegerField2,
                BookingSheet.BS_NReserved2 as DecimalField2,
                BookingSheet.BS_SignatureRequired as SignatureRequired,
                BookingSheet.BS_Note as Note,
                
         coalesce((select not BookingSheetUsage.BSU_Seen
                     from BookingSheetUsage
                    where BookingSheetUsage.BS_ID = BookingSheet.BS_ID
                      and BookingSheetUsage.USR_ID = @usrId
                      and BookingSheetUsage.CUS_ID = @customerId limit 1), 1) as IsNew,
                BookingSheet.BS_Deadline as Deadline,
                BookingSheet.BS_CostCenter as CostCenter,
                ActiveDeployment.AD_ID as ActiveDeploymentInternalId,
                BookingSheet.BS_Enabled as Enabled,
                BookingSheet.BS_DisabledMessage as DisabledMessage
           from BookingSheet
             left join ActiveDeployment 
                    on  BookingSheet.BS_ID = ActiveDeployment.BS_ID
                    and ActiveDeployment.CUS_ID = @customerId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                         or 
                            (ActiveDeployment.AD_ValidFrom is NULL))
           where BookingSheet.BS_ID = @bookingSheetId";
		/// <summary>
		/// Yields a row for each product assignment in this sheet's groups that has its own
		/// packaging unit set, where the product has no ProdPackU entry named like the group's
		/// packaging unit, or none named like the assignment's unit. Only whether any row comes
		/// back is used.
		/// </summary>
		private const string UnavailableProductsRemovedBasedOnPackagesSetupStatement = @"
         select 1
           from BookingSheetProductGroup
                join BookingSheetProductAssignment      
                  on BookingSheetProductGroup.BSPG_ID = BookingSheetProductAssignment.BSPG_ID    
                 and BookingSheetProductAssignment.BSPA_PackagingUnit is not null      
          where BookingSheetProductGroup.BS_ID = @bookingSheetId
            and (   not exists (select ProdPackU.PPU_Name
                                  from ProdPackU
                                 where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID
                                   and ProdPackU.PPU_Name = BookingSheetProductGroup.BSPG_PackagingUnit)
                 or not exists (select 1
                                  from ProdPackU
                                 where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                                   and (   BookingSheetProductAssignment.BSPA_PackagingUnit = ProdPackU.PPU_Name
                                        or BookingSheetProductAssignment.BSPA_PackagingUnit is null)))";
		/// <summary>
		/// Existence probe used by CheckIfExists; the selected value is ignored.
		/// </summary>
		private const string CheckFormStatement = @"
         select 1
         from BookingSheet
         where BS_ID = @bsId";
		/// <summary>
		/// May be null; the constructor then binds a null customerId, so neither the usage subquery
		/// nor the deployment join can match.
		/// </summary>
		private readonly Ixritec.BusinessLayer.Customers.Customer _customer;
		/// <summary>
		/// May be null like the customer; also used as the acting user when saving the seen flag
		/// and no-sale reasons and when loading the customer's orders and logs.
		/// </summary>
		private readonly Ixritec.BusinessLayer.Users.User _user;
		private readonly BookingSheetDefinitionRepository _bookingSheetDefinitionRepository;
		/// <summary>
		/// These Lazy fields are only assigned in fillFieldsFromDataReader, which the constructor
		/// always runs before it returns.
		/// </summary>
		private Lazy<CodelistItem> _codelist1Value;
		private Lazy<CodelistItem> _codelist2Value;
		private Lazy<CodelistItem> _codelist3Value;
		private Lazy<CodelistItem> _codelist4Value;
		private Lazy<CodelistItem> _codelist5Value;
		private Lazy<CodelistItem> _codelist6Value;
		private Lazy<ProductCollection> _availableIncentiveProducts;
		private Lazy<BookingSheetAttachmentCollection> _bookingSheetAttachments;
		private Lazy<CodelistItem> _costCenter;
		/// <summary>
		/// Throws RecordNotFoundException when no sheet has this id. The fields are filled before
		/// the repository is created, so the repository receives an instance whose id and other
		/// values are already set.
		/// </summary>
		internal BookingSheetDefinition( int bookingSheetDefinitionInternalId, Ixritec.BusinessLayer.Customers.Customer customer, Ixritec.BusinessLayer.Users.User user )
		{
			var database = DatabaseContext.Current.Database;
			_customer = customer;
			_user = user;
			// The current date comes from CurrentDateTime.Instance rather than the system clock,
			// so the deployment window follows whatever that source returns.
			using( var bookingSheetDataReaderRow = database.ExecuteQueryTopOne( BookingSheetStatement, cacheCommand: true, parameters: new DbParameter[] { new DbIntParameter( "usrId", user != null ? user.UserInternalId : default( int? ) ), new DbIntParameter( "customerId", customer != null ? customer.CustomerInternalId : default( int? ) ), new DbIntParameter( "bookingSheetId", bookingSheetDefinitionInternalId ), new DbDateParameter( "currentDateTime", CurrentDateTime.Instance.Get() ) } ) )
			{
				if( bookingSheetDataReaderRow == null )
					throw new RecordNotFoundException();
				fillFieldsFromDataReader( bookingSheetDataReaderRow );
			}
			_bookingSheetDefinitionRepository = new BookingSheetDefinitionRepository( this );
			BookingSheetConfigurationRepository = new BookingSheetConfigurationRepository();
		}
		/// <summary>
		/// Created once per instance in the constructor; ActualConfigurationXml and
		/// DefaultConfigurationXml read from it.
		/// </summary>
		internal BookingSheetConfigurationRepository BookingSheetConfigurationRepository { get; private set; }
		public int BookingSheetDefinitionInternalId { get; internal set; }
		/// <summary>
		/// Null when no active deployment for this customer covers the current date.
		/// </summary>
		public int? ActiveDeploymentInternalId { get; private set; }
		public string Name { get; internal set; }
		/// <summary>
		/// Queried at most once per instance: the nullable field caches the answer, and later
		/// changes in the database are not seen by this object.
		/// </summary>
		public bool SomeProductsRemovedBasedOnPackagesSetup
		{
			get
			{
				if( !_someProductsRemovedBasedOnPackagesSetup.HasValue )
				{
					using( var dataReader = DatabaseContext.Current.Database.ExecuteQuery( UnavailableProductsRemovedBasedOnPackagesSetupStatement, false, new DbParameter[] { new DbIntParameter( "bookingSheetId", BookingSheetDefinitionInternalId ) } ) )
						_someProductsRemovedBasedOnPackagesSetup = dataReader.Any();
				}
				return _someProductsRemovedBasedOnPackagesSetup.Value;
			}
		}
		public bool IsNew
		{
			get
			{
				return _isNew;
			}
			// Persists the inverse as the seen flag, so setting false marks the sheet seen for the
			// stored customer and user. The in-memory field is assigned before the save call.
			set
			{
				_isNew = value;
				_bookingSheetDefinitionRepository.SetSeen( !_isNew, _customer, _user );
			}
		}
		public string ActualConfigurationXml
		{
			get
			{
				return BookingSheetConfigurationRepository.ConfigurationXml;
			}
		}
		public string DefaultConfigurationXml
		{
			get
			{
				return BookingSheetConfigurationRepository.DefaultConfigurationXml;
			}
		}
		public SalesTeam SalesTeam { get; internal set; }
		public DateTime? ValidFrom { get; internal set; }
		public DateTime? ValidTill { get; internal set; }
		public BookingSheetStatus Status { get; internal set; }
		public BookingSheetType Type { get; internal set; }
		/// <summary>
		/// Each value is looked up once, on first read; it is null when the matching column was
		/// null.
		/// </summary>
		public CodelistItem Codelist1Value { get { return _codelist1Value.Value; } }
		public CodelistItem Codelist2Value { get { return _codelist2Value.Value; } }
		public CodelistItem Codelist3Value { get { return _codelist3Value.Value; } }
		public CodelistItem Codelist4Value { get { return _codelist4Value.Value; } }
		public CodelistItem Codelist5Value { get { return _codelist5Value.Value; } }
		public CodelistItem Codelist6Value { get { return _codelist6Value.Value; } }
		/// <summary>
		/// Labels are not cached here; each read asks CustomLabelLoader again.
		/// </summary>
		public static string Codelist1Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist1 ); } }
		public static string Codelist2Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist2 ); } }
		public static string Codelist3Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist3 ); } }
		public static string Codelist4Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist4 ); } }
		public static string Codelist5Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist5 ); } }
		public static string Codelist6Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionCodelist6 ); } }
		/// <summary>
		/// Static, so every instance shares these collections; each is built on first access to its
		/// property, and Lazy's default mode runs the factory only once even across threads.
		/// </summary>
		private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist1 ) );
		private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist2 ) );
		private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist3 ) );
		private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist4 ) );
		private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist5 ) );
		private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionCodelist6 ) );
		private static readonly Lazy<CodelistItemCollection> _noSaleReasonCollection = new Lazy<CodelistItemCollection>( () => new CodelistItemCollection( CodelistItemId.BookingSheetDefinitionNoSaleReason ) );
		public static CodelistItemCollection Codelist1PossibleValues { get { return _codelist1Collection.Value; } }
		public static CodelistItemCollection Codelist2PossibleValues { get { return _codelist2Collection.Value; } }
		public static CodelistItemCollection Codelist3PossibleValues { get { return _codelist3Collection.Value; } }
		public static CodelistItemCollection Codelist4PossibleValues { get { return _codelist4Collection.Value; } }
		public static CodelistItemCollection Codelist5PossibleValues { get { return _codelist5Collection.Value; } }
		public static CodelistItemCollection Codelist6PossibleValues { get { return _codelist6Collection.Value; } }
		public static CodelistItemCollection NoSaleReasonPossibleValues { get { return _noSaleReasonCollection.Value; } }
		public string TextField { get; internal set; }
		public int? IntegerField { get; internal set; }
		public decimal? DecimalField { get; internal set; }
		public string TextField2 { get; internal set; }
		public int? IntegerField2 { get; internal set; }
		public decimal? DecimalField2 { get; internal set; }

		public string Note { get; internal set; }
		public static string TextField1Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionText ); } }
		public static string TextField2Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionText2 ); } }
		public static string DecimalField1Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionDecimal ); } }
		public static string DecimalField2Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionDecimal2 ); } }
		public static string IntegerField1Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionInteger ); } }
		public static string IntegerField2Label { get { return CustomLabelLoader.GetLabel( CustomLabel.BookingSheetDefinitionInteger2 ); } }
		public bool SignatureRequired { get; internal set; }
		public BookingSheetAttachmentCollection BookingSheetAttachments { get { return _bookingSheetAttachments.Value; } }

		public ProductCollection AvailableIncentiveProducts { get { return _availableIncentiveProducts.Value; } }

		public bool Enabled { get; private set; }

		public string DisabledMessage { get; private set; }
		/// <summary>
		/// Raw deadline column, null when the column is null.
		/// </summary>
		internal DateTime? DeadlineInternal { get; set; }

		/// <summary>
		/// Resolved on first read from the CostCenter codelist, or null when the column was null.
		/// </summary>
		internal CodelistItem CostCenter { get { return _costCenter.Value; } }

		/// <summary>
		/// Backing field for IsNew, set from the query and then only through the IsNew setter.
		/// </summary>
		bool _isNew;
		/// <summary>
		/// Null until SomeProductsRemovedBasedOnPackagesSetup runs its query for the first time.
		/// </summary>
		bool? _someProductsRemovedBasedOnPackagesSetup;

		internal CodelistItem ParentCostCenter { get; set; }

		/// <summary>
		/// Adds one Error failure when a non-cancelled booking sheet order of this definition
		/// already exists on the activity; otherwise returns the validation with no failures added.
		/// </summary>
		public BookingSheetNoSaleReasonValidation ValidateNoSaleReason( CustomerActivity customerActivity )
		{
			var bookingSheetNoSaleReasonValidation = new BookingSheetNoSaleReasonValidation();
			if( ExistsBookingSheetOrderOnActivity( customerActivity ) )
				bookingSheetNoSaleReasonValidation.AddFailedValidation( new BookingSheetNoSaleReasonResult( ValidationResultType.Error, BookingSheetNoSaleReasonFailure.ExistsBookingSheetOrderOnActivity ) );
			return bookingSheetNoSaleReasonValidation;
		}

		/// <summary>
		/// A null reason raises NullReferenceException with the parameter name as message. A
		/// failing validation raises InvalidOperationException, so nothing is saved in either case;
		/// otherwise the repository's returned log is handed back.
		/// </summary>
		public BookingSheetLog SetNoSaleReason( CodelistItem noSaleReason, CustomerActivity customerActivity )
		{
			if( noSaleReason == null )
				throw new NullReferenceException( "noSaleReason" );
			if( !ValidateNoSaleReason( customerActivity ).Result )
				throw new InvalidOperationException( "It is not possible set no sale reason !" );
			return _bookingSheetDefinitionRepository.SaveNoSaleReason( noSaleReason, _user, customerActivity );
		}

		/// <summary>
		/// Loads the customer's booking sheet logs visible to the stored user and keeps only those
		/// created on this activity for this definition; true if any remain.
		/// </summary>
		private bool ExistNoSaleReasonReportedOnActivity( CustomerActivity customerActivity )
		{
			var bookingSheetLogs = customerActivity.Customer.GetBookingSheetLogs( _user );
			var bookingSheetLogCollectionFilterBuilder = new BookingSheetLogCollectionFilterBuilder();
			bookingSheetLogCollectionFilterBuilder.FilterBookingSheetLogsCreatedOnActivity( customerActivity );
			bookingSheetLogCollectionFilterBuilder.FilterBookingSheetLogsWithDefinition( this );
			return bookingSheetLogs.LoadItems( bookingSheetLogCollectionFilterBuilder ).Any();
		}

		/// <summary>
		/// Same pattern as the log check, but over the customer's booking sheet orders, with
		/// cancelled orders filtered out. A null activity throws as soon as its Customer is read.
		/// </summary>
		private bool ExistsBookingSheetOrderOnActivity( CustomerActivity customerActivity )
		{
			BookingSheetOrderCollection bookingSheetOrders = customerActivity.Customer.GetBookingSheetOrders( _user );
			var bookingSheetCollectionFilterBuilder = new BookingSheetOrderCollectionFilterBuilder();
			bookingSheetCollectionFilterBuilder.FilterBookingSheetOrderCreatedOnActivity( customerActivity );
			bookingSheetCollectionFilterBuilder.FilterBookingSheetOrdersWithDefinition( this );
			bookingSheetCollectionFilterBuilder.FilterNotCancelledBookingSheetOders();
			return bookingSheetOrders.LoadItems( bookingSheetCollectionFilterBuilder ).Any();
		}


		/// <summary>
		/// Static check that needs no customer or user; true exactly when the query returns a row,
		/// and the reader is disposed before returning.
		/// </summary>
		internal static bool CheckIfExists( int bookingSheetDefinitionInternalId )
		{
			bool bookingSheetExists;
			using( var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne( CheckFormStatement, cacheCommand: true, parameters: new DbParameter[] { new DbIntParameter( "bsId", bookingSheetDefinitionInternalId ) } ) )
			{
				bookingSheetExists = dataReaderRow != null;
			}
			return bookingSheetExists;
		}

		/// <summary>
		/// Runs once, from the constructor. Plain columns are copied at once, while codelist keys,
		/// the cost center id and this instance are captured in closures, so their lookups happen
		/// only when the matching property is first read.
		/// </summary>
		private void fillFieldsFromDataReader( DbDataReaderRow dataReaderRow )
		{
			// A null id becomes 0, and the same rule builds SalesTeam with id 0 when SalesTeamId
			// is null.
			BookingSheetDefinitionInternalId = dataReaderRow.GetIntValue( "BookingSheetInternalId" ).GetValueOrDefault();
			Name = dataReaderRow.GetStringValue( "Name", trim: true );
			var salesTeamId = dataReaderRow.GetIntValue( "SalesTeamId" ).GetValueOrDefault();
			SalesTeam = new SalesTeam( salesTeamId );
			ValidFrom = dataReaderRow.GetDateTimeValue( "ValidFrom" );
			ValidTill = dataReaderRow.GetDateTimeValue( "ValidTill" );
			// Status and type arrive as trimmed strings and are mapped to enums by their
			// converters.
			var statusValue = dataReaderRow.GetStringValue( "Status", trim: true );
			var statusConverter = new BookingSheetStatusToDbValueConverter();
			Status = statusConverter.Convert( statusValue );
			var typeValue = dataReaderRow.GetStringValue( "IntType", trim: true );
			var typeConverter = new BookingSheetTypeToDbValueConverter();
			Type = typeConverter.Convert( typeValue );
			var codelist1Key = dataReaderRow.GetIntValue( "Codelist1" );
			var codelist2Key = dataReaderRow.GetIntValue( "Codelist2" );
			var codelist3Key = dataReaderRow.GetIntValue( "Codelist3" );
			var codelist4Key = dataReaderRow.GetIntValue( "Codelist4" );
			var codelist5Key = dataReaderRow.GetIntValue( "Codelist5" );
			var codelist6Key = dataReaderRow.GetIntValue( "Codelist6" );
			// Keys are read as nullable ints; a null key makes the Lazy yield null without calling
			// GetCodelistItem.
			_codelist1Value = new Lazy<CodelistItem>( () => codelist1Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist1, codelist1Key.Value ) : null );
			_codelist2Value = new Lazy<CodelistItem>( () => codelist2Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist2, codelist2Key.Value ) : null );
			_codelist3Value = new Lazy<CodelistItem>( () => codelist3Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist3, codelist3Key.Value ) : null );
			_codelist4Value = new Lazy<CodelistItem>( () => codelist4Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist4, codelist4Key.Value ) : null );
			_codelist5Value = new Lazy<CodelistItem>( () => codelist5Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist5, codelist5Key.Value ) : null );
			_codelist6Value = new Lazy<CodelistItem>( () => codelist6Key != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.BookingSheetDefinitionCodelist6, codelist6Key.Value ) : null );

			DecimalField = dataReaderRow.GetDecimalValue( "DecimalField" );
			DecimalField2 = dataReaderRow.GetDecimalValue( "DecimalField2" );
			IntegerField = dataReaderRow.GetIntValue( "IntegerField" );
			IntegerField2 = dataReaderRow.GetIntValue( "IntegerField2" );
			TextField = dataReaderRow.GetStringValue( "TextField", trim: true );
			TextField2 = dataReaderRow.GetStringValue( "TextField2", trim: true );
			Note = dataReaderRow.GetStringValue( "Note", trim: true );
			// The query already defaults IsNew to 1; the null-coalesce keeps a null from the
			// reader as new as well.
			_isNew = dataReaderRow.GetBoolValue( "IsNew" ) ?? true;
			// Nullable.Value throws InvalidOperationException if the column is null, so a sheet
			// row needs SignatureRequired set; Enabled below follows the same rule.
			SignatureRequired = dataReaderRow.GetBoolValue( "SignatureRequired" ).Value;
			DeadlineInternal = dataReaderRow.GetDateTimeValue( "Deadline" );
			var costCenterId = dataReaderRow.GetIntValue( "CostCenter" );
			_costCenter = new Lazy<CodelistItem>( () => costCenterId != null ? CodelistItemCollection.GetCodelistItem( CodelistItemId.CostCenter, costCenterId.Value ) : null );
			// Both collections get this instance and are built only on first access through their
			// properties.
			_availableIncentiveProducts = new Lazy<ProductCollection>( () => new ProductCollection( this ) );
			_bookingSheetAttachments = new Lazy<BookingSheetAttachmentCollection>( () => new BookingSheetAttachmentCollection( this ) );
			// Null when the left join found no deployment for the customer on the current date.
			ActiveDeploymentInternalId = dataReaderRow.GetIntValue( "ActiveDeploymentInternalId" );
			Enabled = dataReaderRow.GetBoolValue( "Enabled" ).Value;
			DisabledMessage = dataReaderRow.GetStringValue( "DisabledMessage", trim: true );
		}
	}
}
