/*
 * Carries a product visibility change: the question, the editable product and the change action,
 * which can only be set from within this assembly.
 */
using System;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class MonitoringProductVisibilityChangedEventArgs
    {
        public MonitoringQuestion Question { get; internal set; }
        public EditableMonitoringProduct Product { get; internal set; }
        public MonitoringProductVisibilityChangedAction Action { get; internal set; }
    }
}
