/*
 * Builds a filter that keeps only rows whose product carries a given value in one of the twelve
 * product codelists. GetCodelistItemFilter first checks that the item belongs to a product
 * codelist. It then fills the OnlyCodelistProductStatement template with the caller's product id
 * expression and the codelist's column condition, and pairs the text with an integer parameter
 * holding the codelist item id. ConvertToMacro and GetCodelistParameter switch on the same twelve
 * codelist ids, so after validation each gives a fragment and a parameter name for the same
 * column.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    internal class PaymentProductFilterServant
    {
        #region Members

        #region · Constants ·

        /// <summary>
        /// Each name matches the placeholder in the column condition of the same number below, so a
        /// fragment and its parameter always pair up.
        /// </summary>
        private const string Codelist1ParameterName = "@codelist1";
        private const string Codelist2ParameterName = "@codelist2";
        private const string Codelist3ParameterName = "@codelist3";
        private const string Codelist4ParameterName = "@codelist4";
        private const string Codelist5ParameterName = "@codelist5";
        private const string Codelist6ParameterName = "@codelist6";
        private const string Codelist7ParameterName = "@codelist7";
        private const string Codelist8ParameterName = "@codelist8";
        private const string Codelist9ParameterName = "@codelist9";
        private const string Codelist10ParameterName = "@codelist10";
        private const string Codelist11ParameterName = "@codelist11";
        private const string Codelist12ParameterName = "@codelist12";

        /// <summary>
        /// Placeholders in the template, replaced by plain text in GetCodelistItemFilter; each
        /// appears once.
        /// </summary>
        private const string MacroCodelist = "%MacroProductCodelist%";
        private const string MacroProducIdField = "%MacroProductIdField%";

        /// <summary>
        /// The exists subquery matches the outer row's product by id and then applies one codelist
        /// condition; the column conditions below refer to the PaymentProduct alias, so they only
        /// work inside this subquery.
        /// </summary>
        private const string OnlyCodelistProductStatement =
            @"
         and exists (select 1
                       from Product as PaymentProduct
                      where PaymentProduct.PRD_ID = %MacroProductIdField%
                        %MacroProductCodelist%)";

        /// <summary>
        /// One condition per product codelist column, PRD_CL1 to PRD_CL12; each starts with and, so
        /// it continues the subquery's where clause.
        /// </summary>
        private const string OnlyProductsWhereCodelist1Statement =
            @"
         and PaymentProduct.PRD_CL1 = @codelist1";

        private const string OnlyProductsWhereCodelist2Statement =
            @"
         and PaymentProduct.PRD_CL2 = @codelist2";

        private const string OnlyProductsWhereCodelist3Statement =
            @"
         and PaymentProduct.PRD_CL3 = @codelist3";

        private const string OnlyProductsWhereCodelist4Statement =
            @"
         and PaymentProduct.PRD_CL4 = @codelist4";

        private const string OnlyProductsWhereCodelist5Statement =
            @"
         and PaymentProduct.PRD_CL5 = @codelist5";

        private const string OnlyProductsWhereCodelist6Statement =
            @"
         and PaymentProduct.PRD_CL6 = @codelist6";

        private const string OnlyProductsWhereCodelist7Statement =
           @"
         and PaymentProduct.PRD_CL7 = @codelist7";

        private const string OnlyProductsWhereCodelist8Statement =
            @"
         and PaymentProduct.PRD_CL8 = @codelist8";

        private const string OnlyProductsWhereCodelist9Statement =
            @"
         and PaymentProduct.PRD_CL9 = @codelist9";

        private const string OnlyProductsWhereCodelist10Statement =
            @"
         and PaymentProduct.PRD_CL10 = @codelist10";

        private const string OnlyProductsWhereCodelist11Statement =
            @"
         and PaymentProduct.PRD_CL11 = @codelist11";

        private const string OnlyProductsWhereCodelist12Statement =
            @"
         and PaymentProduct.PRD_CL12 = @codelist12";
        #endregion
        #endregion
        #region Methods

        #region · Public Methods ·

        public Filter GetCodelistItemFilter(CodelistItem codelistItem, string macroProductIdValue)
        {
            // A null item, or one from a codelist that is not a product codelist, throws
            // ArgumentException before any text is built.
            if (!ValidateCodelistItem(codelistItem))
                throw new ArgumentException();

            // macroProductIdValue is inserted as SQL text, not as a parameter, so it must be a
            // column or expression of the outer query.
            string codelistItemQuery = OnlyCodelistProductStatement.Replace(MacroProducIdField, macroProductIdValue).Replace(MacroCodelist, ConvertToMacro(codelistItem));
            // One parameter is enough because each column condition holds exactly one placeholder.
            DbParameter parameter = GetCodelistParameter(codelistItem);

            return new Filter(codelistItemQuery, parameter);
        }

        #endregion

        #region · Private Methods ·

        /// <summary>
        /// Maps the codelist id to its column condition; an unlisted id would leave null, which
        /// validation rules out before this is called.
        /// </summary>
        private string ConvertToMacro(CodelistItem codelist)
        {
            string result = null;

            switch (codelist.CodelistInternalId)
            {
                case (int)CodelistItemId.ProductCodelist1:
                    result = OnlyProductsWhereCodelist1Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist2:
                    result = OnlyProductsWhereCodelist2Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist3:
                    result = OnlyProductsWhereCodelist3Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist4:
                    result = OnlyProductsWhereCodelist4Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist5:
                    result = OnlyProductsWhereCodelist5Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist6:
                    result = OnlyProductsWhereCodelist6Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist7:
                    result = OnlyProductsWhereCodelist7Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist8:
                    result = OnlyProductsWhereCodelist8Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist9:
                    result = OnlyProductsWhereCodelist9Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist10:
                    result = OnlyProductsWhereCodelist10Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist11:
                    result = OnlyProductsWhereCodelist11Statement;
                    break;
                case (int)CodelistItemId.ProductCodelist12:
                    result = OnlyProductsWhereCodelist12Statement;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Uses the same mapping as ConvertToMacro; the parameter value is the codelist item id, so
        /// the filter compares the product's codelist column with that item.
        /// </summary>
        private DbParameter GetCodelistParameter(CodelistItem codelistItem)
        {
            // Stays empty only for ids that ValidateCodelistItem rejects.
            string parameterName = string.Empty;

            switch (codelistItem.CodelistInternalId)
            {
                case (int)CodelistItemId.ProductCodelist1:
                    parameterName = Codelist1ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist2:
                    parameterName = Codelist2ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist3:
                    parameterName = Codelist3ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist4:
                    parameterName = Codelist4ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist5:
                    parameterName = Codelist5ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist6:
                    parameterName = Codelist6ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist7:
                    parameterName = Codelist7ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist8:
                    parameterName = Codelist8ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist9:
                    parameterName = Codelist9ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist10:
                    parameterName = Codelist10ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist11:
                    parameterName = Codelist11ParameterName;
                    break;
                case (int)CodelistItemId.ProductCodelist12:
                    parameterName = Codelist12ParameterName;
                    break;
            }

            return new DbIntParameter(parameterName, codelistItem.CodelistItemInternalId);
        }

        /// <summary>
        /// True only for a non-null item whose codelist id is one of the twelve product codelists;
        /// this check keeps both switches from ending without a match.
        /// </summary>
        private bool ValidateCodelistItem(CodelistItem codelist)
        {
            return codelist != null &&
                (codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist1 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist2 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist3 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist4 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist5 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist6 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist7 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist8 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist9 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist10 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist11 ||
                codelist.CodelistInternalId == (int)CodelistItemId.ProductCodelist12);
        }

        #endregion

        #endregion
    }
}
