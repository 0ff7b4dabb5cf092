/*
 * Represents a read-only application-layer view of one business-layer POS audit item, whose Type
 * is supplied by subclasses. The product and the form answer are wrapped on demand through
 * CustomTaskScheduler, and the result is null when the business-layer value is absent. The form
 * answer is also null when the hide flag passed at construction is set.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class PosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem _readOnlyPosAuditItem;
        private readonly bool _hideFormAnswer;

        public abstract PosAuditItemType Type { get; }

        protected PosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem, bool hideFormAnswer)
        {
            _readOnlyPosAuditItem = posAuditItem;
            _hideFormAnswer = hideFormAnswer;
        }

        public PosMaterialSerialNumberType PosMaterialSerialNumberType
        {
            get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialSerialNumberType)_readOnlyPosAuditItem.PosMaterialSerialNumberType; }
        }

        /// <summary>
        /// Each call creates a new Product wrapper, so results from separate calls are distinct
        /// instances.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Products.Product> GetProductAsync()
        {
            Ixritec.ApplicationLayer.Products.Product result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_readOnlyPosAuditItem.Product != null)
                    {
                        result = new Ixritec.ApplicationLayer.Products.Product(_readOnlyPosAuditItem.Product);
                    }
                });
            return result;
        }

        /// <summary>
        /// When the answer is hidden, the scheduler is not used at all. Otherwise each call creates
        /// a new ReadOnlyFormAnswer, built from the business-layer answer and a wrapper of that
        /// answer's own form definition.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Forms.ReadOnlyFormAnswer> GetFormAnswerAsync()
        {
            Ixritec.ApplicationLayer.Forms.ReadOnlyFormAnswer result = null;

            if (!_hideFormAnswer)
            {
                await CustomTaskScheduler.Schedule(
                    () =>
                    {
                        if (_readOnlyPosAuditItem.FormAnswer != null)
                        {
                            result = new Ixritec.ApplicationLayer.Forms.ReadOnlyFormAnswer(_readOnlyPosAuditItem.FormAnswer, new ApplicationLayer.Forms.FormDefinition(_readOnlyPosAuditItem.FormAnswer.FormDefinition));
                        }
                    });
            }
            return result;
        }
    }
}
