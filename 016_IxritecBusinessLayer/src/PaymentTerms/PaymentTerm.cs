/*
 * Loads one payment term, either from the PaymentTerm master table by its internal id or from the
 * copy stored with an order, and exposes its fields. Each constructor runs a query for at most one
 * row through the current database context and throws RecordNotFoundException when no row comes
 * back. Otherwise it hands the row to FillFieldsFromDataReader, which is why both SQL statements
 * alias their columns to the same names. The labels of the three custom fields come from
 * CustomLabelLoader, not from the row. CheckIfExists tests whether a master record is there
 * without building an object.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PaymentTerms {
  public class PaymentTerm {
    private const string PaymentTermStatement =
      @"
         select PaymentTerm.PT_ID as PaymentTermInternalId,
                PaymentTerm.PT_RealID as Id,
                PaymentTerm.PT_Desc as Description,
                PaymentTerm.PT_TReserved as TextField,
                PaymentTerm.PT_NReserved as DecimalField,
                PaymentTerm.PT_LReserved as IntegerField,
                PaymentTerm.PT_IntType as IntType,
                PaymentTerm.PT_Due as Due,
                PaymentTerm.PT_EOM as EOM,
                PaymentTerm.PT_GenerateReceivable as GenerateReceivable 
           from PaymentTerm
          where PaymentTerm.PT_ID = @ptId";

    /// <summary>
    /// The order copy has no master id, so this query selects NULL for it; FillFieldsFromDataReader
    /// turns that into 0, so a term read from an order reports PaymentTermInternalId 0.
    /// </summary>
    private const string OrderPaymentTermStatement =
      @"
         select NULL as PaymentTermInternalId,
                Order_tabPaymentTerm.ORDPT_RealID as Id,
                Order_tabPaymentTerm.ORDPT_Desc as Description,
                Order_tabPaymentTerm.ORDPT_TReserved as TextField,
                Order_tabPaymentTerm.ORDPT_NReserved as DecimalField,
                Order_tabPaymentTerm.ORDPT_LReserved as IntegerField,
                Order_tabPaymentTerm.ORDPT_IntType as IntType,
                Order_tabPaymentTerm.ORDPT_Due as Due,
                Order_tabPaymentTerm.ORDPT_EOM as EOM,
                Order_tabPaymentTerm.ORDPT_GenerateReceivable as GenerateReceivable 
           from Order_tabPaymentTerm
          where Order_tabPaymentTerm.ORD_TID = @ordTid";

    /// <summary>
    /// Selects only a constant, because CheckIfExists needs nothing but whether a row exists.
    /// </summary>
    private const string CheckPaymentTermStatement =
      @"
         select 1
         from PaymentTerm
         where PaymentTerm.PT_ID = @ptId";

    public PaymentTerm(int paymentTermInternalId) {
      using (
        var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(PaymentTermStatement, true,
          new DbIntParameter("ptId", paymentTermInternalId))) {
        if (dataReaderRow == null)
          throw new RecordNotFoundException();
        FillFieldsFromDataReader(dataReaderRow);
      }
    }

    /// <summary>
    /// Only the nullable parameter type sets this overload apart from the public one: a call with a
    /// plain int binds to PaymentTerm(int), so order lookups must pass an int?.
    /// </summary>
    internal PaymentTerm(int? orderInternalId) {
      using (
        var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(OrderPaymentTermStatement, true,
          new DbIntParameter("ordTid", orderInternalId))) {
        if (dataReaderRow == null)
          throw new RecordNotFoundException();
        FillFieldsFromDataReader(dataReaderRow);
      }
    }

    public int? PaymentTermInternalId { get; internal set; }
    public string Id { get; internal set; }
    public string Description { get; internal set; }

    public string TextField { get; internal set; }

    public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PaymentTermCustomText);

    public decimal? DecimalField { get; internal set; }

    public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PaymentTermCustomDecimal);

    public int? IntegerField { get; internal set; }

    public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PaymentTermCustomInteger);

    internal int Due { get; private set; }

    internal bool Eom { get; private set; }

    internal bool GenerateReceivable { get; private set; }

    internal static bool CheckIfExists(int paymentTermInternalId) {
      using (
        var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckPaymentTermStatement, true,
          new DbIntParameter("ptId", paymentTermInternalId)))
        return dataReaderRow != null;
    }

    private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow) {
      // A null id becomes 0, so after filling this property is never null even though its type
      // allows it.
      PaymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId") ?? 0;
      Id = dataReaderRow.GetStringValue("Id", true);
      Description = dataReaderRow.GetStringValue("Description", true);
      TextField = dataReaderRow.GetStringValue("TextField", true);
      DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
      IntegerField = dataReaderRow.GetIntValue("IntegerField");
      // Due falls back to 0 when null, but EOM and GenerateReceivable read .Value, so the row must
      // hold non-null values for them or an InvalidOperationException is thrown.
      Due = dataReaderRow.GetIntValue("Due") ?? 0;
      Eom = dataReaderRow.GetBoolValue("EOM").Value;
      GenerateReceivable = dataReaderRow.GetBoolValue("GenerateReceivable").Value;
    }
  }
}
