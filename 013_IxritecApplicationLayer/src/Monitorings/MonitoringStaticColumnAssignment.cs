/*
 * Sorts static-column questions into two groups: those tied to no parent question, and those
 * grouped under their parent question's internal id. Callers fill it through the Add overloads and
 * look up a parent's columns with GetAssignedStaticColumns. Clear resets both groups.
 */
using System.Collections.Generic;
using BL = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class MonitoringStaticColumnAssignment
    {
        public MonitoringStaticColumnAssignment()
        {
            IndependentStaticColumns = new List<BL.Monitorings.MonitoringQuestion>();
            AssignedStaticColumns = new Dictionary<int, List<BL.Monitorings.MonitoringQuestion>>();
        }

        public List<BL.Monitorings.MonitoringQuestion> IndependentStaticColumns { get; private set; }

        public Dictionary<int, List<BL.Monitorings.MonitoringQuestion>> AssignedStaticColumns { get; private set; }

        public void Clear()
        {
            IndependentStaticColumns.Clear();
            AssignedStaticColumns.Clear();
        }

        public void Add(BL.Monitorings.MonitoringQuestion staticColumn)
        {
            IndependentStaticColumns.Add(staticColumn);
        }

        public void Add(BL.Monitorings.MonitoringQuestion parentQuestion, BL.Monitorings.MonitoringQuestion staticColumn)
        {
            // A null parent makes the column independent, so this overload also serves callers
            // that have no parent.
            if (parentQuestion == null)
            {
                Add(staticColumn);
                return;
            }
            var id = parentQuestion.MonitoringQuestionInternalId;
            // Columns for the same parent are appended to one list; for example, two adds with
            // parent id 5 leave both in AssignedStaticColumns[5], in the order they were added.
            if (AssignedStaticColumns.ContainsKey(id))
            {
                AssignedStaticColumns[id].Add(staticColumn);
            }
            else
            {
                AssignedStaticColumns.Add(id, new List<BL.Monitorings.MonitoringQuestion>() { staticColumn });
            }
        }

        public List<BL.Monitorings.MonitoringQuestion> GetAssignedStaticColumns(BL.Monitorings.MonitoringQuestion parentQuestion)
        {
            var result = new List<BL.Monitorings.MonitoringQuestion>();
            var id = parentQuestion.MonitoringQuestionInternalId;
            if (AssignedStaticColumns.ContainsKey(id))
            {
                // This returns the stored list itself, so changes the caller makes alter this
                // assignment; an unknown parent gets a fresh empty list.
                result = AssignedStaticColumns[id];
            }
            return result;
        }
    }
}
