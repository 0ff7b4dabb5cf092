using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Forms.Repository;
using Ixritec.BusinessLayer.Gamification;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Gamifications
{
    /// <summary>
    /// Reads and writes the on-device gamification tables: user progress, game events with their
    /// upload flag, and last indicator values.
    /// </summary>
    public class GamificationRepository
    {
        #region SQL statements

        /// <summary>
        /// SQL za dohvat korisnikovog progresa u igri
        /// <para>@userId - ID korisnika iz baze</para>
        /// </summary>
        private const string GetGamificationUserDataStatement = @"
        select GUD_Data
          from GamificationUserData
         where GamificationUserData.USR_ID = @userId";

        /// <summary>
        /// SQL za dohvat zadnje vrijednosti KPI-a
        /// <para>@gameKpiId - ID kpi-a unutar igre</para>
        /// </summary>
        private const string GetGamificationKpiLastValueStatement = @"
        select GKPILV_Value
          from GamificationKpiLastValue
         where GamificationKpiLastValue.GK_ID = @gameKpiId";

        /// <summary>
        /// SQL za dohvat ciljane zadnje vrijednosti KPI-a
        /// <para>@userId - ID korisnika iz baze</para>
        /// <para>@gameKpiId - ID kpi-a unutar igre</para>
        /// <para>@objectType - tip objekta</para>
        /// <para>@objectId - ID objekta</para>
        /// </summary>
        private const string GetGamificationObjectKpiLastValueStatement = @"
        select GOKPILV_KPIValue
          from Gamification_ObjectKpiLastValue
         where Gamification_ObjectKpiLastValue.USR_ID = @userId
         and Gamification_ObjectKpiLastValue.GK_ID = @gameKpiId
         and Gamification_ObjectKpiLastValue.GOKPILV_ObjectId = @objectId
         and Gamification_ObjectKpiLastValue.GOKPILV_ObjectType = @objectType";

        /// <summary>
        /// SQL za dohvat unikatnih ID-jeva svih dogoaja za dani ID igre
        /// <para>@gameId - ID igre iz baze</para>
        /// </summary>
        private const string GetGameEventsGuidsForGameStatement = @"
        select GE_Guid as Guid
          from GamificationEvent
         where GamificationEvent.GE_ID = @gameId
      order by GE_Timestamp desc, 
          case GE_Type 
             when 1 
                then 1 
             when 3
                then 2 
             when 2 
                then 3 
             else 
                GE_Type
           end asc, 
          case 
             when GE_Type = 1 
             then GE_RefValue1 
           end desc";

        /// <summary>
        /// SQL za dohvat svih dogoaja spremnih za slanje
        /// </summary>
        private const string GetGameEventsForUploadStatement = @"
        select GE_ID as GameId,
               GE_Guid as Guid,
               GE_Type as Type,
               GE_RefValue1 as RefValue1,
               GE_RefValue2 as RefValue2,
               GE_RefValue3 as RefValue3,
               GE_Timestamp as Timestamp
          from GamificationEvent
         where GamificationEvent.GE_Uploaded = 0";

        /// <summary>
        /// SQL za dohvat detalja za pojedinani dogaaj
        /// <para>@guid - Unikatni ID dogaaja</para>
        /// </summary>
        private const string GetGameEventStatement = @"
        select GE_Type as Type,
               GE_RefValue1 as RefValue1,
               GE_RefValue2 as RefValue2,
               GE_RefValue3 as RefValue3,
               GE_Timestamp as Timestamp
          from GamificationEvent
         where GamificationEvent.GE_Guid = @guid";

        /// <summary>
        /// SQL za dohvat svih razliitih datuma u kojima su se izvravali dogaaji u igri za zadani ID igre
        /// <para>@gameId - ID igre iz baze</para>
        /// </summary>
        private const string GetGameEventsDistinctDaysCountForGameStatement = @"
        select count(DISTINCT date(GE_Timestamp)) as DatesCount
          from GamificationEvent
         where GE_ID = @gameId";

        /// <summary>
        /// SQL za upisivanje korisnikovog progresa u igri
        /// <para>@userId - ID korisnika iz baze</para>
        /// <para>@data - JSON korisnikovog progresa</para>
        /// </summary>
        private const string InsertOrReplaceGamificationUserDataStatement = @"
         insert or replace into GamificationUserData
                (USR_ID,
                 GUD_Data)
                 values(
                 @userId,
                 @data)";

        /// <summary>
        /// SQL za upisivanje zadnje vrijednosti KPI-a u igri
        /// <para>@gameKpiId - ID kpi-a unutar igre</para>
        /// <para>@kpiValue - Vrijednost KPI-a</para>
        /// </summary>
        private const string InsertOrReplaceGamificationKpiLastValueStatement = @"
         insert or replace into GamificationKpiLastValue
                (GK_ID, GKPILV_Value)
                 values(@gameKpiId, @kpiValue)";

        /// <summary>
        /// SQL za upisivanje zadnje ciljane vrijednosti KPI-a u igri
        /// <para>@userId - ID korisnika iz baze</para>
        /// <para>@gameKpiId - ID kpi-a unutar igre</para>
        /// <para>@objectType - tip objekta</para>
        /// <para>@objectId - ID objekta</para>
        /// <para>@kpiValue - Vrijednost KPI-a</para>
        /// </summary>
        private const string InsertOrReplaceGamificationObjectKpiLastValueStatement = @"
         insert or replace into Gamification_ObjectKpiLastValue
                (USR_ID, GK_ID, GOKPILV_ObjectId, GOKPILV_ObjectType, GOKPILV_KPIValue)
                 values(@userId, @gameKpiId, @objectId, @objectType, @kpiValue)";

        /// <summary>
        /// SQL za upisivanje dogaaja u igri
        /// <para>@gameId - ID igre iz baze</para>
        /// <para>@guid - Unikatni ID dogaaja</para>
        /// <para>@type - Tip dogaaja</para>
        /// <para>@refValue1 - Referentni podatak 1</para>
        /// <para>@refValue2 - Referentni podatak 2</para>
        /// <para>@refValue3 - Referentni podatak 3</para>
        /// <para>@timestamp - UTC timestamp dogaaja</para>
        /// <para>@uploaded - Flag koji oznaava da je dogaaj uploadan na server</para>
        /// </summary>
        private const string InsertOrReplaceGameEventStatement = @"
         insert or replace into GamificationEvent
                (GE_ID,
                 GE_Guid,
                 GE_Type,
                 GE_RefValue1,
                 GE_RefValue2,
                 GE_RefValue3,
                 GE_Timestamp,
                 GE_Uploaded)
                 values(
                 @gameId,
                 @guid,
                 @type,
                 @refValue1,
                 @refValue2,
                 @refValue3,
                 @timestamp,
                 @uploaded)";

        /// <summary>
        /// SQL za update statusa upload-a za dogaaj
        /// <para>@guid - Unikatni ID dogaaja</para>
        /// </summary>
        private const string UpdateGameEventSyncStatusStatement = @"
         update GamificationEvent
            set GE_Uploaded = 1
          where GE_Guid = @guid";

        /// <summary>
        /// SQL za brisanje svih korisnikovih podataka o progresu u igri
        /// </summary>
        private const string DeleteGamificationUserDataStatement = @"
         delete from GamificationUserData";

        /// <summary>
        /// SQL za brisanje svih dogaaja igre
        /// </summary>
        private const string DeleteGamificationEventsStatement = @"
         delete from GamificationEvent";

        /// <summary>
        /// SQL za brisanje svih dogaaja igre za dani ID ngre
        /// <para>@gameId - ID igre iz baze</para>
        /// </summary>
        private const string DeleteGamificationEventsForGameStatement = @"
         delete from GamificationEvent
          where GE_ID = @gameId";

        /// <summary>
        /// SQL za brisanje svih zadnjih vrijednosti KPI-a
        /// </summary>
        private const string DeleteGamificationKpiLastValuesStatement = @"
         delete from GamificationKpiLastValue";

        /// <summary>
        /// SQL za brisanje zadnje ciljane vrijednosti KPI-a u igri
        /// <para>@userId - ID korisnika iz baze</para>
        /// <para>@gameKpiId - ID kpi-a unutar igre</para>
        /// <para>@objectType - tip objekta</para>
        /// <para>@objectId - ID objekta</para>
        /// </summary>
        private const string DeleteGamificationObjectKpiLastValueStatement = @"
        delete from Gamification_ObjectKpiLastValue
         where Gamification_ObjectKpiLastValue.USR_ID = @userId
         and Gamification_ObjectKpiLastValue.GK_ID = @gameKpiId
         and Gamification_ObjectKpiLastValue.GOKPILV_ObjectId = @objectId
         and Gamification_ObjectKpiLastValue.GOKPILV_ObjectType = @objectType";

        /// <summary>
        /// SQL za dohvat odgovara i teksta nad kojim se kreiraju KPI-jevi osnovnih parametara iz forms pitanja
        /// <para>@questionId - ID pitanja</para>
        /// </summary>
        private const string FormQuestionGamificationStatement = @"
            select FQ_Text as text, 
                   FQ_Ans as answer
            from FormQuestion
            where FQ_ID = @questionId";

        #endregion SQL statements

        /// <summary>
        /// Izvravanje query-a za dohvat korisnikovog progresa u igri
        /// </summary>
        /// <param name="user">Korisnik</param>        
        /// <returns> JSON korisnikovog progresa </returns>
        public string GetGamificationUserData(User user)
        {
            string result = null;

            // The loop keeps the last row read; the query filters by user only, so this is null
            // when that user has no stored progress.
            using (DbDataReader resultReader = DatabaseContext.Current.Database.ExecuteQuery(GetGamificationUserDataStatement, true,
                new DbIntParameter("userId", user.UserInternalId)))
            {
                foreach (DbDataReaderData resultData in resultReader)
                {
                    result = resultData.GetStringValue("GUD_Data");
                }
            }

            return result;
        }

        /// <summary>
        /// Izvravanje query-a za dohvat zadnje vrijednosti KPI-a
        /// </summary>
        /// <param name="gameKpiId">ID kpi-a unutar igre</param>
        /// <returns> Zadnja vrijednosti KPI-a </returns>
        public decimal? GetGameKpiValue(int gameKpiId)
        {
            decimal? result = null;

            // Last value for an indicator, keyed only by the indicator id and not by user; null
            // when nothing is stored.
            using (DbDataReader resultReader = DatabaseContext.Current.Database.ExecuteQuery(GetGamificationKpiLastValueStatement, true,
                new DbIntParameter("gameKpiId", gameKpiId)))
            {
                foreach (DbDataReaderData resultData in resultReader)
                {
                    result = resultData.GetDecimalValue("GKPILV_Value");
                }
            }

            return result;
        }

        /// <summary>
        /// Izvravanje query-a za dohvat cjljane zadnje vrijednosti KPI-a
        /// </summary>
        /// <param name="userId">ID korisnika iz baze</param>
        /// <param name="gameKpiId">ID kpi-a unutar igre</param>
        /// <param name="objectType">tip objekta</param>
        /// <param name="objectId">ID objekta unutar igre</param>
        /// <returns> Zadnja ciljana vrijednosti KPI-a </returns>
        public decimal? GetGameKpiValueForObject(int userId, int gameKpiId, string objectType, int? objectId)
        {
            decimal? result = null;

            using (DbDataReader resultReader = DatabaseContext.Current.Database.ExecuteQuery(GetGamificationObjectKpiLastValueStatement, true,
                new DbIntParameter("userId", userId), new DbIntParameter("gameKpiId", gameKpiId),
                new DbStringParameter("objectType", objectType), new DbIntParameter("objectId", objectId)))
            {
                foreach (DbDataReaderData resultData in resultReader)
                {
                    result = resultData.GetDecimalValue("GOKPILV_KPIValue");
                }
            }

            return result;
        }

        /// <summary>
        /// Izvravanje query-a za dohvat svih unikatnih ID-jeva dogaaja za dani ID igre
        /// </summary>
        /// <param name="gameId">ID gre iz baze</param>        
        /// <returns> Lista ID-jeva dogaaja </returns>
        public List<Guid> GetGameEventsGuidsForGame(int gameId)
        {
            List<Guid> gameEventsGuids = new List<Guid>();

            // Order: newest timestamp first, then event type 1, 3, 2 and other types by their
            // number, then type 1 events by descending RefValue1. Reordering the CASE changes
            // which event comes first among events with the same timestamp.
            using (DbDataReader resultReader = DatabaseContext.Current.Database.ExecuteQuery(GetGameEventsGuidsForGameStatement, true,
                new DbIntParameter("@gameId", gameId)))
            {
                gameEventsGuids.AddRange(resultReader.Select(dbDataReaderData => dbDataReaderData.GetGuidValue("Guid")));
            }

            return gameEventsGuids;
        }

        /// <summary>
        /// Izvravanje query-a za dohvat svih razliitih datuma u kojima su se izvravali dogaaji u igri za zadani ID igre
        /// </summary>
        /// <param name="gameId">ID gre iz baze</param>        
        /// <returns> Broj razliitih datuma u kojima su se izvravali dogaaji u igri </returns>
        public int GetGameEventsDatesCountForGame(int gameId)
        {
            // Counts calendar days on which the game has events; several events on one day count
            // once.
            return DatabaseContext.Current.Database.ExecuteScalar<int>(GetGameEventsDistinctDaysCountForGameStatement, true,
                new DbIntParameter("@gameId", gameId));
        }

        /// <summary>
        /// Izvravanje query-a za dohvat detalja za pojedinani dogaaj
        /// </summary>
        /// <param name="guid">Unikatni ID dogaaja</param>        
        /// <returns> Dogaaj </returns>
        public GameEvent GetGameEvent(Guid guid)
        {
            GameEvent result = null;

            // Type and Timestamp are read with .Value, so a stored event with either of them null
            // makes this throw. Null is returned when the guid is unknown.
            using (DbDataReaderRow resultRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetGameEventStatement, true,
                new DbGuidParameter("@guid", guid)))
            {
                if (resultRow != null)
                {
                    result = new GameEvent()
                    {
                        Guid = guid,
                        Type = resultRow.GetIntValue("Type").Value,
                        RefValue1 = resultRow.GetIntValue("RefValue1"),
                        RefValue2 = resultRow.GetStringValue("RefValue2"),
                        RefValue3 = resultRow.GetIntValue("RefValue3"),
                        Timestamp = resultRow.GetDateTimeValue("Timestamp").Value.ToUniversalTime()
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Izvravanje query-a za dohvat svih dogaaja spremnih za slanje
        /// </summary> 
        /// <returns> Lista dogaaja </returns>
        public List<GameEvent> GetGameEventsForUpload()
        {
            List<GameEvent> result = new List<GameEvent>();

            // Loads every event not yet flagged as uploaded, across all games and users,
            // oldest-first order is not guaranteed.
            using (DbDataReader resultReader = DatabaseContext.Current.Database.ExecuteQuery(GetGameEventsForUploadStatement, true))
            {
                foreach (DbDataReaderData resultData in resultReader)
                {
                    GameEvent current = new GameEvent()
                    {
                        GameId = resultData.GetIntValue("GameId").Value,
                        Guid = resultData.GetGuidValue("Guid"),
                        Type = resultData.GetIntValue("Type").Value,
                        RefValue1 = resultData.GetIntValue("RefValue1"),
                        RefValue2 = resultData.GetStringValue("RefValue2"),
                        RefValue3 = resultData.GetIntValue("RefValue3"),
                        Timestamp = resultData.GetDateTimeValue("Timestamp").Value.ToUniversalTime()
                    };
                    result.Add(current);
                }
            }

            return result;
        }

        /// <summary>
        /// Izvravanje query-a za update statusa upload-a za dogaaje
        /// </summary>
        /// <param name="uploadedEvents">Lista dogaaja koji su uspjeno uploadani</param> 
        public void UpdateUploadedStatusForGameEvents(IEnumerable<GameEvent> uploadedEvents)
        {
            // Each event is updated in its own statement; a failure partway leaves the earlier
            // events marked as uploaded and the rest pending.
            foreach (GameEvent uploadedEvent in uploadedEvents)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateGameEventSyncStatusStatement, false,
                    new DbGuidParameter("@guid", uploadedEvent.Guid));
            }
        }

        /// <summary>
        /// Izvravanje query-a za spremanje svih novih dogaaja igre
        /// </summary>
        /// <param name="gameEvents">Lista dogaaja koji se spremaju</param>      
        /// <param name="isUploaded">Flag koji oznaava da je dogaaj uploadan na server</param>      
        public void SaveGameEvents(IEnumerable<GameEvent> gameEvents, bool isUploaded)
        {
            // Insert or replace: saving an event whose guid already exists overwrites it,
            // including its upload flag, so re-saving with isUploaded false makes it pending
            // again.
            foreach (GameEvent gameEvent in gameEvents)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrReplaceGameEventStatement, false,
                    new DbIntParameter("@gameId", gameEvent.GameId),
                    new DbGuidParameter("@guid", gameEvent.Guid),
                    new DbIntParameter("@type", gameEvent.Type),
                    new DbIntParameter("@refValue1", gameEvent.RefValue1),
                    new DbStringParameter("@refValue2", gameEvent.RefValue2),
                    new DbIntParameter("@refValue3", gameEvent.RefValue3),
                    new DbDateTimeParameter("@timestamp", gameEvent.Timestamp),
                    new DbIntParameter("@uploaded", isUploaded ? 1 : 0));
            }
        }

        /// <summary>
        /// Izvravanje query-a za spremanje  korisnikovog progresa u igri
        /// </summary>
        /// <param name="user">Korisnik</param>        
        /// <param name="data">JSON korisnikovog progresa</param>        
        public void SaveGamificationUserData(User user, string data)
        {
            // Insert or replace keeps exactly one progress row per user; the new JSON overwrites
            // the old one.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrReplaceGamificationUserDataStatement, true,
                new DbIntParameter("userId", user.UserInternalId),
                new DbStringParameter("data", data));
        }

        /// <summary>
        /// Izvravanje query-a za spremanje  zadnje vrijednosti KPI-a
        /// </summary>
        /// <param name="gameKpiId">ID kpi-a unutar igre</param>   
        /// <param name="kpiValue">Vrijednost KPI-a</param>   
        public void SaveGameKpiValue(int gameKpiId, decimal kpiValue)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrReplaceGamificationKpiLastValueStatement, true,
                new DbIntParameter("gameKpiId", gameKpiId),
                new DbDecimalParameter("kpiValue", kpiValue));
        }

        /// <summary>
        /// Izvravanje query-a za spremanje  zadnje ciljane vrijednosti KPI-a
        /// </summary>
        /// <param name="userId">ID korisnika iz baze</param>
        /// <param name="gameKpiId">ID kpi-a unutar igre</param>
        /// <param name="objectType">tip objekta</param>
        /// <param name="objectId">ID objekta unutar igre</param>
        /// <param name="kpiValue">Zadnja ciljana vrijednost KPI-a</param>  
        public void SaveGameKpiValue(int userId, int gameKpiId, string objectType, int objectId, decimal kpiValue)
        {
            // Only positive values are stored; zero or a negative value deletes the stored row
            // instead, so a later read returns null rather than zero.
            if (kpiValue > default(decimal))
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrReplaceGamificationObjectKpiLastValueStatement, true,
                    new DbIntParameter("userId", userId), new DbIntParameter("gameKpiId", gameKpiId),
                    new DbStringParameter("objectType", objectType), new DbIntParameter("objectId", objectId),
                    new DbDecimalParameter("kpiValue", kpiValue));
            }
            else
            {
                RemoveGameKpiLastValue(userId, gameKpiId, objectType, objectId);
            }
        }

        /// <summary>
        /// Izvravanje query-a za brisanje zadnje ciljane vrijednosti KPI-a
        /// </summary>
        /// <param name="userId">ID korisnika iz baze</param>
        /// <param name="gameKpiId">ID kpi-a unutar igre</param>
        /// <param name="objectType">tip objekta</param>
        /// <param name="objectId">ID objekta unutar igre</param>
        public void RemoveGameKpiLastValue(int userId, int gameKpiId, string objectType, int objectId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteGamificationObjectKpiLastValueStatement, true,
                new DbIntParameter("userId", userId), new DbIntParameter("gameKpiId", gameKpiId),
                new DbStringParameter("objectType", objectType), new DbIntParameter("objectId", objectId));
        }

        /// <summary>
        /// Izvravanje query-a za brisanje svih korisnikovih podataka o progresu u igri
        /// </summary>        
        public void DeleteGamificationUserData()
        {
            // Deletes progress for all users on the device, not only the current one.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteGamificationUserDataStatement, true);
        }

        /// <summary>
        /// Izvravanje query-a za brisanje svih dogaaja igre
        /// </summary>  
        /// <param name="gameId">ID igre iz baze</param>
        public void DeleteGamificationEvents(int? gameId)
        {
            // A null game id deletes the events of every game, uploaded or not.
            if (gameId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteGamificationEventsForGameStatement, true, new DbIntParameter("@gameId", gameId));
            }
            else
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteGamificationEventsStatement, true);
            }
        }

        /// <summary>
        /// Izvravanje query-a za brisanje svih zadnjih vrijednosti KPI-a
        /// </summary>
        public void DeleteGamificationKpiLastValues()
        {
            // Deletes the last values of every indicator.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteGamificationKpiLastValuesStatement, true);
        }

        /// <summary>
        /// Izvravanje query-a za dohvat odgovara i teksta nad kojim se kreiraju KPI-jevi osnovnih parametara iz forms pitanja
        /// </summary>
        /// <param name="questionId">ID pitanja</param>        
        public FormQuestionBaseData GetFormQuestionBaseData(int questionId)
        {
            string questionText = null;
            string possibleAnswers = null;

            using (DbDataReader questionInfoReader = DatabaseContext.Current.Database.ExecuteQuery(FormQuestionGamificationStatement, true,
                new DbIntParameter("questionId", questionId)))
            {
                foreach (DbDataReaderData questionInfoData in questionInfoReader)
                {
                    questionText = questionInfoData.GetStringValue("text");
                    possibleAnswers = questionInfoData.GetStringValue("answer");
                }
            }

            // Null only when the question row is missing or both its text and answers are null; if
            // one of them is present the other is passed on as null.
            return questionText == null && possibleAnswers == null ? null :
                FormQuestionRepository.GetFormQuestionBaseData(questionText, possibleAnswers);
        }

        /// <summary>
        /// Vraa text odabranog odgovora za pitanje na forms-u
        /// </summary>
        /// <param name="value">Odabrani odgovor na pitanje</param> 
        /// <param name="answerOptions">Lista svih mogunih odgovora</param>
        /// <param name="isOneFromMany">Flag koji oznaava prema kojoj metodi se vraa odgovor</param>
        /// <returns>String koji sadri tekst odabranog odgovora za pitanje na forms-u</returns>
        public string GetFormAnswerOption(string value, List<FormQuestionOption> answerOptions, bool isOneFromMany)
        {
            const char spaceCharacter = ' ';

            string answer = string.Empty;

            // Single choice gives the chosen option's text, or an empty string when no option
            // matches. Multiple choice joins the texts of all matched options with single spaces,
            // e.g. "A", "B" gives "A B".
            if (isOneFromMany)
            {
                answer = OneFromManyFormQuestion.GetAnswer(value, answerOptions)?.Value ?? string.Empty;
            }
            else
            {
                foreach (FormQuestionOption foundOption in ManyFromManyFormQuestion.GetAnswer(value, answerOptions))
                {
                    if (answer.Length > 0)
                    {
                        answer += spaceCharacter;
                    }
                    answer += foundOption.Value;
                }
            }

            return answer;
        }

        /// <summary>
        /// Vraa objekt pitanja za monitoring definiciku i ID pitanja
        /// </summary>
        /// <param name="monitoringDefId">ID monitoring definiciju u kojem se nalazi pitanje</param> 
        /// <param name="questionId">ID pitanja</param>
        /// <returns>MonitoringQuestion objekt</returns>
        public MonitoringQuestion GetMonitoringQuestion(int monitoringDefId, int questionId)
        {
            // Loads all questions of the monitoring definition on every call just to return one of
            // them.
            MonitoringQuestionCollection questions = new MonitoringQuestionCollection(monitoringDefId);
            questions.LoadItems();
            return questions.GetMonitoringQuestion(questionId);
        }
    }
}
