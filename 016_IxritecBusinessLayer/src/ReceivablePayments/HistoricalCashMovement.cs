/*
 * Loads one recorded cash-register item by cash desk id and item id and exposes it as a read-only
 * cash movement. The constructor first lets CashMovementRepository fill the values behind the
 * explicit ICashMovement properties. It then runs its own query for the date, the ids and the
 * desk's pay type, and a missing row raises RecordNotFoundException. The linked payment, order and
 * trip are wrapped in Lazy, so each is loaded only on first access, and the concrete cash desk is
 * chosen from the stored pay type when first requested. Subclasses read their own fields after
 * this constructor returns.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public abstract class HistoricalCashMovement : ICashMovement
	{
		int CashDeskInternalId
		{
			get;
			set;
		}

		/// <summary>
		/// The inner join to CashRegister supplies the pay type. The left join to ReceivablePayment
		/// gives a null PaymentIdFromReceivablePayment when the item's RP_TID has no matching
		/// payment row, while PaymentIdFromCashRegisterItem keeps the raw reference.
		/// </summary>
		const string CashMovementStatement = @"
         select CashRegisterItem.CRI_ID as CashMovementInternalId,
                CashRegisterItem.CRI_Date as CashMovementDate,                
                CashRegisterItem.RP_TID as PaymentIdFromCashRegisterItem,
                ReceivablePayment.RP_TID as PaymentIdFromReceivablePayment,                
                CashRegisterItem.ORD_TID as OrderId,
                CashRegisterItem.TRIP_ID as TripId,
                CashRegister.CR_Pay as CashDeskPay
         from CashRegisterItem
              join CashRegister
                on CashRegister.CR_ID = CashRegisterItem.CR_ID
              left outer join ReceivablePayment
                on ReceivablePayment.RP_TID = CashRegisterItem.RP_TID
         where CashRegisterItem.CR_ID = @crId
           and CashRegisterItem.CRI_ID = @criId";

		readonly int _cashDeskInternalId;
		CashDesk _cashDesk;
		string _cashDeskPay;

		Lazy<HistoricalReceivablePayment> _historicalPayment;
		Lazy<FinalOrder> _order;
		Lazy<Trip> _trip;

		internal HistoricalCashMovement(int cashDeskInternalId, int cashMovementInternalId)
		{
			_cashDeskInternalId = cashDeskInternalId;

			var cashMovementRepository = new CashMovementRepository(_cashDeskInternalId, cashMovementInternalId);
			cashMovementRepository.FillCashMovement(this);

			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CashMovementStatement, true,
				new DbIntParameter("@crId", cashDeskInternalId),
				new DbIntParameter("@criId", cashMovementInternalId)))
			{
				// ExecuteQueryTopOne gives null when no row matches both ids, so an unknown pair
				// fails here instead of leaving a half-filled object.
				if (dataReaderRow == null)
				{
					throw new RecordNotFoundException();
				}

				FillFieldsFromDataReader(dataReaderRow);
			}
		}

		public int CashMovementInternalId { get; internal set; }

		public DateTime CashMovementDate { get; internal set; }

		public HistoricalReceivablePayment ReceivablePayment { get { return _historicalPayment.Value; } }

		public int? ReceivablePaymentInternalId { get; private set; }

		public string TextField { get { return AsCashMovement.TextField; } }

		public static string TextFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomText); } }

		public decimal? DecimalField { get { return AsCashMovement.DecimalField; } }

		public static string DecimalFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomDecimal); } }

		public int? IntegerField { get { return AsCashMovement.IntegerField; } }

		public static string IntegerFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomInteger); } }

		public string Note { get { return AsCashMovement.Note; } }

		public string Description { get { return AsCashMovement.Description; } }

		public decimal Sum { get { return AsCashMovement.Sum; } }

		/// <summary>
		/// These explicit interface properties can be written by code that holds the object as
		/// ICashMovement, while the public properties of the same names stay read-only.
		/// AsCashMovement routes those public getters to these values.
		/// </summary>
		string ICashMovement.Note { get; set; }

		string ICashMovement.Description { get; set; }

		decimal ICashMovement.Sum { get; set; }

		ICashMovement AsCashMovement { get { return this; } }

		string ICashMovement.TextField { get; set; }

		decimal? ICashMovement.DecimalField { get; set; }

		int? ICashMovement.IntegerField { get; set; }

		/// <summary>
		/// Zero counts as incoming: a Sum of 0 or 12.50 gives CashIn, and -3 gives CashOut.
		/// </summary>
		public CashFlowDirection CashFlowDirection
		{
			get
			{
				var cashFlowDirection = CashFlowDirection.CashOut;
				if (AsCashMovement.Sum >= 0)
				{
					cashFlowDirection = CashFlowDirection.CashIn;
				}
				return cashFlowDirection;
			}
		}

		public CashDesk CashDesk
		{
			get
			{
				// The desk is built once from _cashDeskPay, compared case-insensitively with the
				// database identifiers of the cash and document types. If the value matches
				// neither, _cashDesk stays null, the getter returns null, and the comparison runs
				// again on the next call.
				if (_cashDesk == null)
				{
					var cashDeskTypeConverter = new CashDeskTypeConverter();

					if (String.Compare(_cashDeskPay, cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Cash),
						StringComparison.OrdinalIgnoreCase) == 0)
					{
						_cashDesk = new CashDeskOfTypeCash(_cashDeskInternalId);
					}
					else if (String.Compare(_cashDeskPay, cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Document),
						StringComparison.OrdinalIgnoreCase) == 0)
					{
						_cashDesk = new CashDeskOfTypeCheque(_cashDeskInternalId);
					}
				}
				return _cashDesk;
			}
		}

		public FinalOrder Order { get { return _order.Value; } }

		public Trip Trip { get { return _trip.Value; } }

		void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			// A null id becomes 0 and a null date becomes the default DateTime, rather than
			// staying null.
			CashMovementInternalId = dataReaderRow.GetIntValue("CashMovementInternalId") ?? default(int);
			CashMovementDate = dataReaderRow.GetDateTimeValue("CashMovementDate") ?? default(DateTime);
			var paymentIdFromReceivablePayment = dataReaderRow.GetIntValue("PaymentIdFromReceivablePayment");
			// This id can have a value while ReceivablePayment returns null, because the lazy
			// payment below uses the id from the left-joined payment row, not this one.
			ReceivablePaymentInternalId = dataReaderRow.GetIntValue("PaymentIdFromCashRegisterItem");
			var orderId = dataReaderRow.GetIntValue("OrderId");

			// Each lambda captures the nullable id read here and returns null when that id is
			// absent, so nothing is loaded until the matching property is first read.
			_historicalPayment = new Lazy<HistoricalReceivablePayment>(
				() =>
				{
					if (!paymentIdFromReceivablePayment.HasValue)
					{
						return null;
					}

					return new HistoricalReceivablePayment(paymentIdFromReceivablePayment.Value);
				});

			_order = new Lazy<FinalOrder>(
				() =>
				{
					if (!orderId.HasValue)
					{
						return null;
					}

					return new FinalOrder(orderId.Value, false);
				});

			var tripId = dataReaderRow.GetIntValue("TripId");

			_trip = new Lazy<Trip>(
				() =>
				{
					if (!tripId.HasValue)
					{
						return null;
					}

					return new Trip(tripId.Value);
				});

			_cashDeskPay = dataReaderRow.GetStringValue("CashDeskPay", true);
		}
	}
}
