namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	/// <summary>
	/// Only Completed guarantees that every photo has been uploaded. Running does not.
	/// </summary>
	public enum UploadStatus
	{
		/// <summary>
		/// job is still waiting for its assigned QueueItem to be processed by the background job processor
		/// </summary>
		None,
		/// <summary>
		/// job has began but is not yet completed, there is no guarantee that this status means
		/// that ALL photos are already uploaded
		/// </summary>
		Running,
		/// <summary>
		/// job has finalized, ALL photos are uploaded
		/// </summary>
		Completed,
	}
}
