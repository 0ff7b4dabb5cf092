/*
 * Supplies a view with the captions and selectable values for an audit item's free fields: one
 * text field, one integer field, one decimal field, six codelists and a reason. Each caption
 * getter reads a static member of EditablePosAuditItem inside work passed to the custom task
 * scheduler, and returns that value after awaiting the work. Each possible-values getter passes a
 * reader lambda to a CodelistsRepository created once per presenter. The getters share no state
 * beyond that repository, so they can be called in any order.
 */
using System;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class PosAuditItemCodelistsPresenter
    {
        /// <summary>
        /// Created in the constructor and reused by every possible-values getter of this instance;
        /// the label getters never touch it.
        /// </summary>
        private readonly CodelistsRepository _codelistsRepository;

        public PosAuditItemCodelistsPresenter()
        {
            _codelistsRepository = new CodelistsRepository();
        }

        /// <summary>
        /// The lambda writes into the captured local, and the method returns whatever was stored
        /// there once the awaited task completes; because the local starts as null, the caller
        /// receives null if nothing was stored.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;

            // The static read sits inside the scheduled action instead of being done directly, so
            // it runs wherever and whenever the custom scheduler executes that action; the label
            // getters below repeat this pattern with other members.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.TextFieldLabel;
            });

            return result;
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.IntegerFieldLabel;
            });

            return result;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.DecimalFieldLabel;
            });

            return result;
        }

        /// <summary>
        /// Codelist labels 1 to 6 map one-to-one, in order, onto Codelist1Label through
        /// Codelist6Label of EditablePosAuditItem.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist1Label;
            });

            return result;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist2Label;
            });

            return result;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist3Label;
            });

            return result;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist4Label;
            });

            return result;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist5Label;
            });

            return result;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosAuditItem.Codelist6Label;
            });

            return result;
        }

        /// <summary>
        /// Passes a lambda rather than the value, so Codelist1PossibleValues is read only when the
        /// repository invokes it. The repository decides how those values become a
        /// CollectionPresenter of CodelistItem.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist1PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist2PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist3PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist4PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist5PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.Codelist6PossibleValues);
        }

        /// <summary>
        /// Uses the same deferred read as the codelist getters, but for the reason values; this
        /// presenter has no matching reason label getter.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetReasonPossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosAuditItem.ReasonPossibleValues);
        }
    }
}
