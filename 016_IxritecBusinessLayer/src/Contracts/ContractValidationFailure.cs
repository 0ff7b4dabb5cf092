/*
 * Reasons a contract fails validation; zero is itself a failure, not success.
 */
namespace Ixritec.BusinessLayer.Contracts
{
    public enum ContractValidationFailure
    {
        FormAnswerNotFromContract = 0,
        OneOrMoreFormQuestionValidationsFailed = 1,
        SignatureIsMandatory = 2,
    }
}
