/*
 * Returns the captions for a POS material's configurable fields as asynchronous results: two each
 * of text, integer and decimal fields, plus six codelists. Every getter reads one static member of
 * PosMaterial inside work passed to the custom task scheduler, awaits that work, and then returns
 * the value captured in a local. The class keeps no fields and offers no possible-values getters.
 * Instances are therefore interchangeable, and the getters can be called in any order.
 */
using System.Threading.Tasks;

using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.Codelists
{
    /// <summary>
    /// Has only the implicit parameterless constructor, so no setup is needed before any of the
    /// twelve getters is called.
    /// </summary>
    public class PosMaterialItemCodelistPresenter
    {
        public async Task<string> GetTextField1LabelAsync()
        {
            // Stays null unless the scheduled lambda stores a value before the awaited task
            // finishes, so null is also what the caller gets if PosMaterialTextField1Label is
            // itself null.
            string result = null;
            // The caller's continuation reads result only after this task completes; the other
            // eleven getters follow the same capture-then-await order with a different PosMaterial
            // member.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialTextField1Label;
            });
            return result;
        }

        public async Task<string> GetIntegerField1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialIntegerField1Label;
            });
            return result;
        }

        public async Task<string> GetDecimalField1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialDecimalField1Label;
            });
            return result;
        }

        /// <summary>
        /// This is the second group of three field labels; suffix 2 maps to the PosMaterial members
        /// ending in 2Label, just as suffix 1 does above.
        /// </summary>
        public async Task<string> GetTextField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialTextField2Label;
            });
            return result;
        }

        public async Task<string> GetIntegerField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialIntegerField2Label;
            });
            return result;
        }

        public async Task<string> GetDecimalField2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialDecimalField2Label;
            });
            return result;
        }

        /// <summary>
        /// Codelist labels 1 to 6 read PosMaterialCodelist1Label through PosMaterialCodelist6Label
        /// in order; this presenter loads no values for these codelists, only their captions.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist1Label;
            });
            return result;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist2Label;
            });
            return result;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist3Label;
            });
            return result;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist4Label;
            });
            return result;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist5Label;
            });
            return result;
        }

        /// <summary>
        /// This is the last getter, and it behaves like the rest: it returns whatever
        /// PosMaterialCodelist6Label holds when the scheduled action runs.
        /// </summary>
        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                result = PosMaterial.PosMaterialCodelist6Label;
            });
            return result;
        }
    }
}
