using DalleZo.Core.Interfaces;
using DalleZo.Core.Interfaces.IO;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.OperationLogs
{
	internal interface IOperationLog
	{
		/// <summary>
		/// referencedOperationLog links this entry to an earlier one. The optional arguments
		/// default to null.
		/// </summary>
		BusinessLayer.OperationLogs.OperationLog Log(OperationCode operationCode,
			long? refInternalId = null,
			int? definitionRefInternalId = null,
			BusinessLayer.OperationLogs.OperationLog referencedOperationLog = null,
			string note = null);
	}
}
