/*
 * Base for the KPI exception presenters, holding the store rating repository and optional product
 * category that derived classes pass in, plus the exception type and count they set. Its two
 * protected helpers fill a task subject or task note template by replacing placeholder macros.
 * These macros cover the selected-exception count, the two exception list texts, the product
 * category and the repository date. Both helpers apply the same replacements in the same order.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Tasks;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public abstract class KpiException
    {
        #region Constants

        /// <summary>
        /// Placeholders recognised in subject and note templates; string.Replace matches them as
        /// exact, case-sensitive text.
        /// </summary>
        protected const string SelectedExceptionsMacro = "%selected_exceptions%";
        protected const string ExceptionsListWithValueMacro = "%exceptions_list_withvalue%";
        protected const string ExceptionsListWithValueAndTargetMacro = "%exceptions_list_withvalueandtarget%";
        protected const string ProductCategoryMacro = "%product_category%";
        protected const string CurrentDateMacro = "%current-date%";

        #endregion

        #region Fields

        private readonly StoreRatingRepository _storeRatingRepository;

        /// <summary>
        /// Null means no single category; the macro helpers then substitute the formatter's
        /// all-categories label.
        /// </summary>
        protected readonly ProductCategory _productCategory;

        #endregion

        #region Constructors

        internal KpiException(
            StoreRatingRepository storeRatingRepository, ProductCategory productCategory)
        {
            _storeRatingRepository = storeRatingRepository;
            _productCategory = productCategory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by derived constructors; the protected setters keep outside callers from changing
        /// them.
        /// </summary>
        public KpiExceptionType Type { get; protected set; }

        public int Count { get; protected set; }

        public abstract string Label { get; }

        #endregion

        #region Methods

        protected string GetTaskSubjectWithReplaceMacros(string subject, string valueReplacedText,
            string valueAndTargetReplacedText, int exceptions)
        {
            // A null subject yields null without touching the formatter.
            string subjectReplaced = null;
            if (subject != null)
            {
                // The count macro is always replaced first with the formatter's text for the
                // exceptions argument; Replace is global, so every occurrence in the template
                // changes.
                subjectReplaced = subject.Replace(
                    SelectedExceptionsMacro,
                    _storeRatingRepository.StoreRatingFormater.GetValueForIntegerValue(
                        exceptions));

                // Blank or whitespace list text leaves the macro in place instead of erasing it,
                // so a template like "Missing: %exceptions_list_withvalue%" keeps the raw macro
                // when no list text is given.
                if (!string.IsNullOrWhiteSpace(valueReplacedText))
                {
                    subjectReplaced = subjectReplaced.Replace(
                        ExceptionsListWithValueMacro,
                        valueReplacedText);
                }

                if (!string.IsNullOrWhiteSpace(valueAndTargetReplacedText))
                {
                    subjectReplaced = subjectReplaced.Replace(
                        ExceptionsListWithValueAndTargetMacro,
                        valueAndTargetReplacedText);
                }

                // With or without a category this macro gets filled, falling back to the
                // formatter's all-categories label.
                if (_productCategory != null)
                {
                    subjectReplaced = subjectReplaced.Replace(
                        ProductCategoryMacro,
                        _productCategory.Name);
                }
                else
                {
                    subjectReplaced = subjectReplaced.Replace(
                        ProductCategoryMacro,
                        _storeRatingRepository.StoreRatingFormater.GetLabelForAllCategories());
                }

                // The date comes from the repository's Date, not the current clock.
                subjectReplaced = subjectReplaced.Replace(
                    CurrentDateMacro,
                    _storeRatingRepository.StoreRatingFormater.GetValueForDateValue(_storeRatingRepository.Date));
            }
            return subjectReplaced;
        }

        /// <summary>
        /// Runs the same macro sequence as GetTaskSubjectWithReplaceMacros; keeping both in step
        /// keeps subject and note templates behaving alike.
        /// </summary>
        protected string GetTaskNoteWithReplaceMacros(string note, string valueReplacedText,
            string valueAndTargetReplacedText, int exceptions)
        {
            var noteReplaced = note;

            if (note != null)
            {
                noteReplaced = note.Replace(
                    SelectedExceptionsMacro,
                    _storeRatingRepository.StoreRatingFormater.GetValueForIntegerValue(
                        exceptions));

                if (!string.IsNullOrWhiteSpace(valueReplacedText))
                {
                    noteReplaced = noteReplaced.Replace(
                        ExceptionsListWithValueMacro,
                        valueReplacedText);
                }

                if (!string.IsNullOrWhiteSpace(valueAndTargetReplacedText))
                {
                    noteReplaced = noteReplaced.Replace(
                        ExceptionsListWithValueAndTargetMacro,
                        valueAndTargetReplacedText);
                }

                if (_productCategory != null)
                {
                    noteReplaced = noteReplaced.Replace(
                        ProductCategoryMacro,
                        _productCategory.Name);
                }
                else
                {
                    noteReplaced = noteReplaced.Replace(
                        ProductCategoryMacro,
                        _storeRatingRepository.StoreRatingFormater.GetLabelForAllCategories());
                }

                noteReplaced = noteReplaced.Replace(
                    CurrentDateMacro,
                    _storeRatingRepository.StoreRatingFormater.GetValueForDateValue(_storeRatingRepository.Date));
            }
            return noteReplaced;
        }

        #endregion
    }
}
