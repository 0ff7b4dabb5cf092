/*
 * Gives a handler the editable POS audit to fill, together with a delegate that saves the filled
 * audit. Both are supplied by the internal constructor and are exposed unchanged through read-only
 * properties.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class FillPosAuditNeededEventArgs
    {
        private readonly EditablePosAudit _editablePosAuditToFill;
        private readonly Func<Task> _saveFilledPosAuditAsync;

        internal FillPosAuditNeededEventArgs(EditablePosAudit editablePosAuditToFill, Func<Task> saveFilledPosAuditAsync)
        {
            _editablePosAuditToFill = editablePosAuditToFill;
            _saveFilledPosAuditAsync = saveFilledPosAuditAsync;
        }

        public EditablePosAudit PosAuditToFill
        {
            get { return _editablePosAuditToFill; }
        }

        public Func<Task> SaveFilledPosAuditAnswerActionAsync
        {
            get { return _saveFilledPosAuditAsync; }
        }
    }
}
