namespace Ixritec.ApplicationLayer.Forms
{
    // The arrangement of the items is meaningful for building a list of FormAnswerApprovalStatusImage items

    /// <summary>
    /// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Forms.FormAnswerApprovalStatus"/>
    /// </summary>
    public enum FormAnswerApprovalStatus
	{
		/// <summary>
		/// This order indexes the FormAnswerApprovalStatusImage list. NotApplicable was appended
		/// last, so add any new status after it.
		/// </summary>
		NotDetermined,
		WaitingForApproval,
		Approved,
		Rejected,
        NotApplicable
	}
}
