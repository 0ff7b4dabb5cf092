/*
 * Supplies a view with the captions and selectable values for a POS material movement item's free
 * fields: one text field, one integer field, one decimal field, six codelists and a reason.
 * Caption getters read static members of EditablePosMaterialMovementItem inside work passed to the
 * custom task scheduler, and return the captured value once that work is awaited. Possible-values
 * getters pass a reader lambda to a CodelistsRepository built in the constructor and return the
 * CollectionPresenter of CodelistItem that the repository produces.
 */
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class PosMaterialMovementItemCodelistsPresenter
    {
        /// <summary>
        /// There is one repository per presenter instance; it is assigned once in the constructor
        /// and shared by all seven possible-values getters.
        /// </summary>
        private readonly CodelistsRepository _codelistsRepository;

        public PosMaterialMovementItemCodelistsPresenter()
        {
            _codelistsRepository = new CodelistsRepository();
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            // Left null until the scheduled lambda assigns it, so the caller receives null
            // whenever TextFieldLabel is null or nothing has been stored by the time the task
            // completes.
            string result = null;

            // result is read only after the awaited task completes; the eight label getters below
            // repeat this pattern with other members.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.TextFieldLabel;
            });

            return result;
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.IntegerFieldLabel;
            });

            return result;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.DecimalFieldLabel;
            });

            return result;
        }

        /// <summary>
        /// Codelist labels 1 to 6 read Codelist1Label through Codelist6Label of
        /// EditablePosMaterialMovementItem, in the same order as the possible-values getters
        /// further down.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist1Label;
            });

            return result;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist2Label;
            });

            return result;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist3Label;
            });

            return result;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist4Label;
            });

            return result;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist5Label;
            });

            return result;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = EditablePosMaterialMovementItem.Codelist6Label;
            });

            return result;
        }

        /// <summary>
        /// The lambda delays reading Codelist1PossibleValues until the repository calls it. The
        /// values therefore reflect what EditablePosMaterialMovementItem holds at that moment, not
        /// at the moment this method is entered.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist1PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist2PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist3PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist4PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist5PossibleValues);
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialMovementItem.Codelist6PossibleValues);
        }

        /// <summary>
        /// Reason values come from EditablePosMaterialPickupMovementItem rather than
        /// EditablePosMaterialMovementItem. Changing the reason list this presenter returns
        /// therefore means changing ReasonPossibleValues on that pickup type.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetReasonPossibleValuesAsync()
        {
            return await _codelistsRepository.GetCodelistValuesAsync(() => EditablePosMaterialPickupMovementItem.ReasonPossibleValues);
        }
    }
}
