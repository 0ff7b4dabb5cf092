using DalleZo.Core.Interfaces;
using DalleZo.Core.Interfaces.General;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.Logging;
using DalleZo.Core.Interfaces.Security;
using DalleZo.Core.Interfaces.Services;
using DalleZo.Core.Interfaces.Settings;
using Ixritec.BusinessLayer.General;
using Ixritec.BusinessLayer.Logs;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.BusinessLayer.Communication.LocationQueries;
using Ixritec.BusinessLayer.Communication.Client;
using Ixritec.BusinessLayer.CommunicationBuilders;
using Ixritec.BusinessLayer.Communication.LogFiles;
using Ixritec.BusinessLayer.Communication.PrintTempates;
using Ixritec.BusinessLayer.Communication.RemoteFileSystems;
using Ixritec.BusinessLayer.Communication.Schemas;
using Ixritec.BusinessLayer.Communication.UserReceipts;
using Ixritec.BusinessLayer.Communication.UserSessions;
using Ixritec.BusinessLayer.Communication.Users;
using Ixritec.BusinessLayer.Exceptions;
using Ixritec.BusinessLayer.Versioning;
using Ixritec.BusinessLayer.OperationLogs.Logs;
using Ixritec.BusinessLayer.OperationLogs.Logs.References;
using Ixritec.BusinessLayer.DirectCommunication.Client;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.OperationLogs
{
	internal interface IOperationLog
	{
		/// <summary>
		/// startOperationLog links this entry to an earlier one. The optional note defaults to
		/// null.
		/// </summary>
		OperationLog Log(OperationCode operationCode,
			long? refInternalId,
			int? definitionRefInternalId,
			OperationLog startOperationLog,
			string note = null);
	}
}
