using DalleZo.Core.Interfaces;
using DalleZo.Core.Interfaces.IO;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.OperationLogs
{
	internal interface IOperationLog
	{
		/// <summary>
		/// startOperationLog links this entry to an earlier one. The optional note defaults to
		/// null.
		/// </summary>
		BusinessLayer.OperationLogs.OperationLog Log(OperationCode operationCode,
			long? refInternalId,
			int? definitionRefInternalId,
			BusinessLayer.OperationLogs.OperationLog startOperationLog,
			string note = null);
	}
}
