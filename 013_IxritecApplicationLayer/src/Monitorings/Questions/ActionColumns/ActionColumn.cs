/*
 * Application-layer base for action columns, which wrap business-layer action columns. The factory
 * reads the business column's ActionType and picks the matching subclass. Each subclass reports
 * its own ActionColumnType, and the base marks every action column as not sortable and never
 * answered.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns
{
    using MonitoringQuestion = Ixritec.BusinessLayer.Monitorings.MonitoringQuestion;

    public abstract class ActionColumn : AdditionalColumn
    {
        private readonly Ixritec.BusinessLayer.Monitorings.ActionColumn _blActionColumn;

        internal ActionColumn(MonitoringQuestion monitoringQuestion) : base(monitoringQuestion)
        {
            // The constructor accepts a general question but casts it to the business-layer action
            // column. Passing any other question type throws InvalidCastException at construction
            // time.
            _blActionColumn = (BusinessLayer.Monitorings.ActionColumn)monitoringQuestion;
        }

        public abstract ActionColumnType ActionColumnType { get; }
        public override AdditionalColumnType AdditionalColumnType => AdditionalColumnType.Action;
        public override bool IsSortable => false;

       internal BusinessLayer.Monitorings.ActionColumn BlActionColumn => _blActionColumn;

       /// <summary>
       /// Maps CheckProduct, ShoppingList and ShoppingListWithQuantity to their subclasses. Any
       /// other action type throws NotSupportedException with the type in the message, so the
       /// factory never returns null.
       /// </summary>
       internal static ActionColumn CreateActionColumn(BusinessLayer.Monitorings.ActionColumn column)
        {
            ActionColumn result;
            switch (column.ActionType)
            {
                case BusinessLayer.Monitorings.ActionColumnType.CheckProduct:
                    result = new CheckProductActionColumn(column);
                    break;
                case BusinessLayer.Monitorings.ActionColumnType.ShoppingList:
                    result = new ShoppingListActionColumn(column);
                    break;
                case BusinessLayer.Monitorings.ActionColumnType.ShoppingListWithQuantity:
                    result = new ShoppingListWithQuantityActionColumn(column);
                    break;
                default:
                    throw new NotSupportedException("Not supported monitoring action column type :" + column.ActionType);
            }
            return result;
        }

        /// <summary>
        /// Action columns never count as answered. The method returns an already completed task
        /// holding false and schedules no work.
        /// </summary>
        internal override Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            return Task.FromResult(false);
        }
    }
}
