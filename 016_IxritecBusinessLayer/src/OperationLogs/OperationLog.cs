using System;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Users;

using Newtonsoft.Json;

namespace Ixritec.BusinessLayer.OperationLogs
{
    /// <summary>
    /// Rappresenta un'operazione registrata dall'applicativo.
    /// </summary>
    public class OperationLog
    {
        const string SQlStatement = @"
         select OperationLog.OL_ID as OperationLogInternalId,
                OperationLog.OL_DateTime as CreatedDate,
                OperationLog.OC_ID as OperationCode,            
                OperationLog.OL_Lat as Lat,
                OperationLog.OL_Long as Long,
                OperationLog.OC_RefID as RefId,
                OperationLog.OC_DefinitionRefID as DefinitionRefId,
                OperationLog.OL_ID_Start as StartOperationLogInternalId,
                OperationLog.OL_Note as Note,
                OperationLog.OL_ApplicationType as ApplicationType
          from OperationLog
            where OperationLog.OL_ID = @operationLogInternalId 
              and DEV_ID = @devId " ;

        /// <summary>
        /// The start log is loaded on first use only, since it in turn can have its own start log.
        /// </summary>
        System.Lazy<OperationLog> _startOperationLog;


        /// <summary>
        /// Loads only a log recorded by the user's device; throws RecordNotFoundException when none
        /// matches.
        /// </summary>
        public OperationLog(int operationLogInternalId, User user)
        {
            User = user;
           
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SQlStatement,
                                                                                true, 
                                                                                new DbIntParameter("operationLogInternalId", operationLogInternalId),
                                                                                new DbIntParameter("devId", user.Device.DeviceInternalId)))
            {
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReader);
            }                                                                             
        }


        /// <summary>
        /// Id di sistema dell'operazione registrata.
        /// </summary>
        public int OperationLogInternalId { get; private set; }

        /// <summary>
        /// Utente che ha eseguito l'operazione.
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Data e ora di esecuzione dell'operazione.
        /// </summary>
        public DateTime? CreatedDate { get; private set; }

        /// <summary>
        /// Codice corrispondente al tipo di operazione.
        /// </summary>
        public OperationCode Code { get; private set; }

        /// <summary>
        /// Posizione geografica in cui è stata eseguita l'operazione.
        /// </summary>
        public GeographicCoordinates Position { get; private set; }

        /// <summary>
        /// Id di sistema della risorsa a cui fa riferimento l'operazione, le richieste di contanti o le postazioni appoggiate eseguite,
        /// o null se l'operazione non fa riferimento a nessuna risorsa.
        /// </summary>
        public int? RefId { get; private set; }

        /// <summary>
        /// Id di sistemma di un'ulteriore riferimento dell'operazione oltre quello fornito dal parametro RefId,
        /// o null se non esiste un secondo riferimento per l'operazione.
        /// </summary>
        public int? DefinitionRefId { get; private set; }

        public string ApplicationType { get; private set; }

        /// <summary>
        /// Descrizione dell'operazione eseguita, opzionalmente aggiunta dall'utente nelle recenti operazioni.
        /// </summary>
        public string Note { get; private set; }

        /// <summary>
        /// Primo log di inizio del paio a cui appartiene l'attuale log.
        /// </summary>
        public OperationLog StartOperationLog
        {
            get
            {
                return _startOperationLog.Value;
            }
        }

        /// <summary>
        /// On mobile, start and exit of the application are never recorded and null is returned;
        /// null is also returned when the insert yields no id or no user is given.
        /// </summary>
        public static OperationLog CreateNewLog(OperationCode operationCode,
                                         long? refInternalId,
                                         User user,
                                         int? tripId,
                                         int? definitionRefInternalId,
                                         OperationLog startOperationLog,
                                         string applicationType,
                                         int? activityId = null,
                                         string note = null)
        {
            OperationLog log = null;

            if (BusinessLayerStateInternal.Instance.PlatformType != PlatformType.Mobile ||
                (BusinessLayerStateInternal.Instance.PlatformType == PlatformType.Mobile &&
                    (operationCode != OperationCode.ApplicationStart && operationCode != OperationCode.ApplicationExit)))
            {
                OperationLogRepository operationLogRepository;
                operationLogRepository = new OperationLogRepository();

                int? operationLogId = operationLogRepository.Insert(operationCode, refInternalId, user, tripId, definitionRefInternalId, startOperationLog, applicationType, activityId, note);
                if (operationLogId != null && user != null)
                {
                    // The new log is read back from the database so all fields hold what was
                    // stored.
                    log = new OperationLog(operationLogId.Value, user);
                }
            }

            return log;
        }

        void FillFieldsFromDataReader(DbDataReaderRow dataReader)
        {
            this.OperationLogInternalId = dataReader.GetIntValue("OperationLogInternalId") ?? 0;
            this.CreatedDate = dataReader.GetDateTimeValue("CreatedDate");
            // A missing code reads as zero.
            this.Code = (OperationCode)(dataReader.GetIntValue("OperationCode") ?? 0);
            double? latitude = dataReader.GetDoubleValue("Lat");
            double? longitude = dataReader.GetDoubleValue("Long");
            // A position is set only when both coordinates are present; otherwise it stays null.
            if (latitude != null && longitude != null)
            {
                this.Position = new GeographicCoordinates(latitude.Value, longitude.Value);
            }
            this.RefId = dataReader.GetIntValue("RefId");
            this.DefinitionRefId = dataReader.GetIntValue("DefinitionRefId");
            int? startOperationLogInternalId = dataReader.GetIntValue("StartOperationLogInternalId");
            // The start id is captured now, so the log is looked up only when StartOperationLog is
            // read, with the same user and device.
            this._startOperationLog = new Lazy<OperationLog>(() =>
            {
                if (startOperationLogInternalId == null)
                {
                    return null;
                }
                return new OperationLog(startOperationLogInternalId.Value, User);
            });
            this.Note = dataReader.GetStringValue("Note", true);
            this.ApplicationType = dataReader.GetStringValue("ApplicationType", true);
        }

    }
}
