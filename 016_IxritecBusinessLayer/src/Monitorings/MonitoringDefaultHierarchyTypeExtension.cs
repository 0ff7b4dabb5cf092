/*
 * Extension methods that turn a MonitoringDefaultHierarchyType or a CodelistItemId into product
 * codelist terms: the matching CodelistItemId and the qualified Product column name, PRD_CL1
 * through PRD_CL12. IsCodelist separates the twelve codelist hierarchy types from Category and
 * Brand. Check it before calling ToCodelistItemId or the hierarchy-type ToProductCodelistColumn,
 * because both throw InvalidOperationException for anything outside Codelist1 to Codelist12. The
 * two ToProductCodelistColumn overloads agree: for each codelist hierarchy type, calling it
 * directly gives the same column as calling ToCodelistItemId first, so Codelist3 gives
 * ProductCodelist3 and both paths return "Product.PRD_CL3".
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.BusinessLayer.Monitorings
{
    public static class MonitoringDefaultHierarchyTypeExtension
    {
        /// <summary>
        /// Public placeholder token; no method in this class replaces it, so putting a column name
        /// in its place is left to code that uses the constant.
        /// </summary>
        public const string ProductCodelistFieldMacro = "%PRODUCT_CODELIST_FIELD%";

        /// <summary>
        /// Each column is qualified with the Product table name, so the returned strings fit only
        /// queries where Product is reachable under that exact name or alias.
        /// </summary>
        private const string Codelist1Field = "Product.PRD_CL1";
        private const string Codelist2Field = "Product.PRD_CL2";
        private const string Codelist3Field = "Product.PRD_CL3";
        private const string Codelist4Field = "Product.PRD_CL4";
        private const string Codelist5Field = "Product.PRD_CL5";
        private const string Codelist6Field = "Product.PRD_CL6";
        private const string Codelist7Field = "Product.PRD_CL7";
        private const string Codelist8Field = "Product.PRD_CL8";
        private const string Codelist9Field = "Product.PRD_CL9";
        private const string Codelist10Field = "Product.PRD_CL10";
        private const string Codelist11Field = "Product.PRD_CL11";
        private const string Codelist12Field = "Product.PRD_CL12";

        /// <summary>
        /// One-to-one mapping from CodelistN to ProductCodelistN; Category, Brand and any other
        /// value reach the default and throw InvalidOperationException, so a non-codelist hierarchy
        /// type never maps to some codelist by accident.
        /// </summary>
        public static CodelistItemId ToCodelistItemId(this MonitoringDefaultHierarchyType hierarchyType)
        {
            switch (hierarchyType)
            {
                case MonitoringDefaultHierarchyType.Codelist1:
                    return CodelistItemId.ProductCodelist1;
                case MonitoringDefaultHierarchyType.Codelist2:
                    return CodelistItemId.ProductCodelist2;
                case MonitoringDefaultHierarchyType.Codelist3:
                    return CodelistItemId.ProductCodelist3;
                case MonitoringDefaultHierarchyType.Codelist4:
                    return CodelistItemId.ProductCodelist4;
                case MonitoringDefaultHierarchyType.Codelist5:
                    return CodelistItemId.ProductCodelist5;
                case MonitoringDefaultHierarchyType.Codelist6:
                    return CodelistItemId.ProductCodelist6;
                case MonitoringDefaultHierarchyType.Codelist7:
                    return CodelistItemId.ProductCodelist7;
                case MonitoringDefaultHierarchyType.Codelist8:
                    return CodelistItemId.ProductCodelist8;
                case MonitoringDefaultHierarchyType.Codelist9:
                    return CodelistItemId.ProductCodelist9;
                case MonitoringDefaultHierarchyType.Codelist10:
                    return CodelistItemId.ProductCodelist10;
                case MonitoringDefaultHierarchyType.Codelist11:
                    return CodelistItemId.ProductCodelist11;
                case MonitoringDefaultHierarchyType.Codelist12:
                    return CodelistItemId.ProductCodelist12;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns true for exactly the twelve values that ToCodelistItemId and the hierarchy-type
        /// ToProductCodelistColumn accept, so a true result guarantees those calls will not throw.
        /// </summary>
        public static bool IsCodelist(this MonitoringDefaultHierarchyType hierarchyType)
        {
            // The result starts as false, so Category, Brand and any unlisted value, including an
            // undefined cast integer, return false without needing a default case.
            var isCodelist = false;
            switch (hierarchyType)
            {
                case MonitoringDefaultHierarchyType.Category:
                case MonitoringDefaultHierarchyType.Brand:
                    break;
                case MonitoringDefaultHierarchyType.Codelist1:
                case MonitoringDefaultHierarchyType.Codelist2:
                case MonitoringDefaultHierarchyType.Codelist3:
                case MonitoringDefaultHierarchyType.Codelist4:
                case MonitoringDefaultHierarchyType.Codelist5:
                case MonitoringDefaultHierarchyType.Codelist6:
                case MonitoringDefaultHierarchyType.Codelist7:
                case MonitoringDefaultHierarchyType.Codelist8:
                case MonitoringDefaultHierarchyType.Codelist9:
                case MonitoringDefaultHierarchyType.Codelist10:
                case MonitoringDefaultHierarchyType.Codelist11:
                case MonitoringDefaultHierarchyType.Codelist12:
                    isCodelist = true;
                    break;
            }

            return isCodelist;
        }

        /// <summary>
        /// Maps ProductCodelist1 to ProductCodelist12 onto PRD_CL1 to PRD_CL12 by the same number,
        /// and any other CodelistItemId throws InvalidOperationException; for example,
        /// ProductCodelist10 returns "Product.PRD_CL10".
        /// </summary>
        public static string ToProductCodelistColumn(this CodelistItemId codelistItemId)
        {
            switch (codelistItemId)
            {
                case CodelistItemId.ProductCodelist1:
                    return Codelist1Field;
                case CodelistItemId.ProductCodelist2:
                    return Codelist2Field;
                case CodelistItemId.ProductCodelist3:
                    return Codelist3Field;
                case CodelistItemId.ProductCodelist4:
                    return Codelist4Field;
                case CodelistItemId.ProductCodelist5:
                    return Codelist5Field;
                case CodelistItemId.ProductCodelist6:
                    return Codelist6Field;
                case CodelistItemId.ProductCodelist7:
                    return Codelist7Field;
                case CodelistItemId.ProductCodelist8:
                    return Codelist8Field;
                case CodelistItemId.ProductCodelist9:
                    return Codelist9Field;
                case CodelistItemId.ProductCodelist10:
                    return Codelist10Field;
                case CodelistItemId.ProductCodelist11:
                    return Codelist11Field;
                case CodelistItemId.ProductCodelist12:
                    return Codelist12Field;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Maps the hierarchy type straight to the column without going through CodelistItemId.
        /// Keep its twelve cases in step with ToCodelistItemId and the CodelistItemId overload, or
        /// the two paths would return different columns for the same type.
        /// </summary>
        public static string ToProductCodelistColumn(this MonitoringDefaultHierarchyType hierarchyType)
        {
            switch (hierarchyType)
            {
                case MonitoringDefaultHierarchyType.Codelist1:
                    return Codelist1Field;
                case MonitoringDefaultHierarchyType.Codelist2:
                    return Codelist2Field;
                case MonitoringDefaultHierarchyType.Codelist3:
                    return Codelist3Field;
                case MonitoringDefaultHierarchyType.Codelist4:
                    return Codelist4Field;
                case MonitoringDefaultHierarchyType.Codelist5:
                    return Codelist5Field;
                case MonitoringDefaultHierarchyType.Codelist6:
                    return Codelist6Field;
                case MonitoringDefaultHierarchyType.Codelist7:
                    return Codelist7Field;
                case MonitoringDefaultHierarchyType.Codelist8:
                    return Codelist8Field;
                case MonitoringDefaultHierarchyType.Codelist9:
                    return Codelist9Field;
                case MonitoringDefaultHierarchyType.Codelist10:
                    return Codelist10Field;
                case MonitoringDefaultHierarchyType.Codelist11:
                    return Codelist11Field;
                case MonitoringDefaultHierarchyType.Codelist12:
                    return Codelist12Field;
                // Category and Brand have no product codelist column and end up here, as do
                // undefined values.
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
