/*
 * Stages of a digital monitoring process: not marked, uploading, sending, analyzing, then
 * completion, failure or error.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum DigitalProcessStatus
    {
        NotMarked,
        Uploading,
        Sending,
        Analyzing,
        CompletedSuccesful,
        CompletedFailed,
        Error,
        CompletedSuccesfulWithoutResultScene
    }
}
