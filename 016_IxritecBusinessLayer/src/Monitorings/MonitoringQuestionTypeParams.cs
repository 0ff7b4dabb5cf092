using System;

namespace Ixritec.BusinessLayer.Monitorings
{
	/// <summary>
	/// Class Monitoring Question Type Params
	/// </summary>
	internal class MonitoringQuestionTypeParams
	{
		#region Properties

		/// <summary>
		/// Nullable, so a question type can exist without a general info attribute.
		/// </summary>
		internal int? GenInfoId { get; set; }

		/// <summary>
		/// Monitoring question data type
		/// </summary>
		internal MonitoringQuestionDataType Type { get; set; }

		#endregion
	}
}
