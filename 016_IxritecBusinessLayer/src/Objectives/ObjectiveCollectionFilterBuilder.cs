/*
 * Adds a filter on objective collections that keeps objectives the user has not yet finished. The
 * filter is a correlated subquery on TaskLog, and `FilterNotStartedAndInProgress` registers it
 * with the base builder together with the two status values it compares against.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using DbWrappers = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Objectives
{
   internal class ObjectiveCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// For each TaskDefinition row, this finds the newest non-postponed TaskLog time for this
      /// user and customer, then joins back to the entry at that time. The left outer joins mean an
      /// objective with no matching entry gets a null status and is kept. For example, an objective
      /// whose latest entry is InProgress is kept, while one whose latest entry is Completed is
      /// dropped.
      /// </summary>
      private const string OnlyNotStartedAndInProgressStatement = @"
         and TaskDefinition.TD_ID in (select TaskDefinitionRow.TD_ID
                                        from TaskDefinition as TaskDefinitionRow
                                             left outer join (select TD_ID, Max(TL_Datetime) as LastDatetime
                                                     from TaskLog
                                                    where TL_Postponed = 0
                                                      and TD_ID = TaskDefinition.TD_ID
                                                      and USR_ID = @userId
                                                      and CUS_ID = @cusId
                                                 group by TaskLog.TD_ID) as LastTaskLog 
                                               on LastTaskLog.TD_ID = TaskDefinitionRow.TD_ID
                                             left outer join TaskLog
                                               on TaskLog.TD_ID = LastTaskLog.TD_ID
                                              and TaskLog.TL_Datetime = LastTaskLog.LastDatetime
                                              and TaskLog.TL_Postponed = 0
                                              and TaskLog.USR_ID = @userId
                                              and TaskLog.CUS_ID = @cusId
                                       where TaskDefinitionRow.TD_ID = TaskDefinition.TD_ID
                                         and (   TaskLog.TL_STATUS is null
                                              or TaskLog.TL_STATUS = @NotStarted
                                              or TaskLog.TL_STATUS = @InProgress))";

      internal void FilterNotStartedAndInProgress()
      {
         AddFilter(new Filter(OnlyNotStartedAndInProgressStatement, new DbWrappers.DbParameter[] {new DbWrappers.DbIntParameter("NotStarted", (int)ObjectiveStatus.NotStarted),
                                                                                                  new DbWrappers.DbIntParameter("InProgress", (int)ObjectiveStatus.InProgress) }));
      }
   }
}
