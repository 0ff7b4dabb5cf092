/*
 * Loads one stored receivable payment by its RP_TID and exposes its header, its related objects
 * and the actions still possible on it: cancelling and printing. The constructor reads the row,
 * raising RecordNotFoundException when it is absent, and then sets up Lazy wrappers for the cash
 * movements, the payment items and the cancel and printing repositories. User, customer and trip
 * are made lazy inside FillFieldsFromDataReader from ids in the row. The collections receive this
 * object and read its filled fields, such as PaymentInternalId, only when first accessed.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalReceivablePayment : IReceivablePayment
	{
		const string PaymentStatement = @"
         select ReceivablePayment.RP_TID as PaymentInternalId,
                ReceivablePayment.RP_ID as Id,
                ReceivablePayment.RP_Date as PaymentDate,
                ReceivablePayment.RP_StornoDate as StornoDate,
                ReceivablePayment.RP_StornoID as StornoId,
                ReceivablePayment.RP_Status as RPStatus,
                ReceivablePayment.RP_Sum as Sum,
                ReceivablePayment.TRIP_ID as TripId,
                ReceivablePayment.CUS_ID as CustomerInternalId,
                ReceivablePayment.USR_ID as UserInternalId                
         from ReceivablePayment
         where ReceivablePayment.RP_TID = @rpTid";

		readonly Lazy<HistoricalCashMovementCollection> _historicalCashMovementCollection;
		readonly Lazy<HistoricalReceivablePaymentItemCollection> _historicalPaymentItemCollection;
		readonly Lazy<ReceivablePaymentsPrintingRepository> _receivablePaymentPrintingRepository;
		readonly Lazy<CancelRepository> _cancelRepository;

		Lazy<Customer> _customer;
		Lazy<User> _user;
		Lazy<Trip> _trip;
		ReceivablePaymentStatus _receivablePaymentStatus;

		internal HistoricalReceivablePayment(int paymentId)
		{
			using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(PaymentStatement, true,
				new DbIntParameter("@rpTid", paymentId)))
			{
				if (readerRow == null)
				{
					throw new RecordNotFoundException();
				}

				FillFieldsFromDataReader(readerRow);
			}

			// Each collection is given this payment only when first read, by which point the row's
			// fields are filled, and each Lazy builds its object once.
			_historicalCashMovementCollection = new Lazy<HistoricalCashMovementCollection>(() =>
			{
				return new HistoricalCashMovementCollection(this);
			});

			_historicalPaymentItemCollection = new Lazy<HistoricalReceivablePaymentItemCollection>(() =>
			{
				return new HistoricalReceivablePaymentItemCollection(this);
			});

			_cancelRepository = new Lazy<CancelRepository>(() =>
			{
				return new CancelRepository();
			});

			_receivablePaymentPrintingRepository = new Lazy<ReceivablePaymentsPrintingRepository>(() =>
			{
				return new ReceivablePaymentsPrintingRepository();
			});
		}

		public int PaymentInternalId { get; internal set; }

		public DateTime PaymentDate { get; internal set; }

		public DateTime? CanceledDate { get; internal set; }

		public string CancelationNumber { get; internal set; }

		public bool Printed { get; internal set; }

		public HistoricalReceivablePaymentItemCollection ReceivablePaymentItems { get { return _historicalPaymentItemCollection.Value; } }

		public HistoricalCashMovementCollection CashMovements { get { return _historicalCashMovementCollection.Value; } }

		public string Id { get; internal set; }

		public Customer Customer { get { return _customer.Value; } }

		public User User { get { return _user.Value; } }

		public decimal Sum { get; internal set; }

		public ReceivablePaymentStatus Status { get { return _receivablePaymentStatus; } internal set { _receivablePaymentStatus = value; } }

		/// <summary>
		/// Only asks the cancel repository and changes nothing; Cancel repeats the same check.
		/// </summary>
		public ReceivablePaymentCancelValidation CheckIfIsCancelable(User user)
		{
			return _cancelRepository.Value.CanCancel(this, user);
		}

		/// <summary>
		/// The printing repository saves this payment before the print engine runs. The engine
		/// receives only PaymentInternalId, as ReceivablePaymentInternalID. Reading Customer for
		/// the PrintFile loads the customer if it was not loaded yet.
		/// </summary>
		public PrintFile Print(PrintTemplates.ReceivablePaymentPrintTemplate printTemplate,
			PrintEngineExportType printEngineExportType)
		{
			_receivablePaymentPrintingRepository.Value.Save(this);

			return new PrintFile(BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
					printEngineExportType,
					new PrintEngineParameter("ReceivablePaymentInternalID", PaymentInternalId)),
				printTemplate,
				printEngineExportType,
				Customer);
		}

		public Trip Trip { get { return _trip.Value; } }

		/// <summary>
		/// Written only through the interface; Customer is loaded from this value on first access.
		/// </summary>
		int IReceivablePayment.CustomerInternalId { get; set; }

		IReceivablePayment AsReceivablePayment { get { return this; } }

		/// <summary>
		/// Cancels only when CanCancel reports a true Result. Otherwise it throws
		/// InvalidOperationException without the validation details, which CheckIfIsCancelable
		/// returns.
		/// </summary>
		public void Cancel(User user)
		{
			if (_cancelRepository.Value.CanCancel(this, user).Result)
			{
				_cancelRepository.Value.Cancel(this, user);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		void FillFieldsFromDataReader(DbDataReaderRow readerRow)
		{
			// Null integer, decimal and date columns become 0 or the default date. A missing user
			// id therefore yields a User built for id 0, while a missing trip id yields a null
			// Trip. CanceledDate and CancelationNumber are read without defaults.
			PaymentInternalId = readerRow.GetIntValue("PaymentInternalId") ?? default(int);
			Id = readerRow.GetStringValue("Id", true);
			PaymentDate = readerRow.GetDateTimeValue("PaymentDate") ?? default(DateTime);
			CanceledDate = readerRow.GetDateTimeValue("StornoDate");
			CancelationNumber = readerRow.GetStringValue("StornoId", true);
			Sum = readerRow.GetDecimalValue("Sum") ?? default(decimal);
			var userId = readerRow.GetIntValue("UserInternalId") ?? default(int);
			AsReceivablePayment.CustomerInternalId = readerRow.GetIntValue("CustomerInternalId") ?? default(int);

			_user = new Lazy<User>(() =>
			{
				return new User(userId);
			});

			_customer = new Lazy<Customer>(() =>
			{
				return new Customer(AsReceivablePayment.CustomerInternalId);
			});

			var tripId = readerRow.GetIntValue("TripId");
			_trip = new Lazy<Trip>(() =>
			{
				if (!tripId.HasValue)
				{
					return null;
				}

				return new Trip(tripId.Value);
			});

			// The status text is mapped to ReceivablePaymentStatus once here, and Status returns
			// the stored value.
			var statusText = readerRow.GetStringValue("RPStatus", true);
			var receivablePaymentStatusConverter = new ReceivablePaymentStatusConverter();
			_receivablePaymentStatus = receivablePaymentStatusConverter.GetPaymentStatus(statusText);
		}
	}
}
