/*
 * Describes one failed order entry check by its severity and identification. The longer
 * constructor also sets a custom id and text, which stay null when the shorter constructor is
 * used.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
  public class OrderEntryValidationResult
  {
    internal OrderEntryValidationResult(Infrastructure.ValidationResultType type, OrderEntryValidationFailure identification)
    {
      Type = type;
      Identification = identification;
    }

    internal OrderEntryValidationResult(Infrastructure.ValidationResultType type, OrderEntryValidationFailure identification, string customValidationId, string customValidationText)
        : this(type, identification)
    {
      CustomValidationText = customValidationText;
      CustomValidationId = customValidationId;
    }

    /// <summary>
    /// Settable only within the assembly, so values can change after construction.
    /// </summary>
    public Infrastructure.ValidationResultType Type { get; internal set; }

    public OrderEntryValidationFailure Identification { get; internal set; }

    public string CustomValidationId { get; internal set; }

    public string CustomValidationText { get; internal set; }
  }
}
