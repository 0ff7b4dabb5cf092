/*
 * Keeps a fixed two-way table between SecurityPermissionId values and their text labels, and
 * converts in either direction. The string constants exist only to fill the static Items
 * dictionary, which is built once when the class is first used. Both Convert overloads read that
 * one table and no instance state, so every instance gives the same answers. Enum-to-text is a
 * hashed lookup, while text-to-enum scans the entries and compares whole strings ignoring case. A
 * permission converts only if it has an entry in Items, so a new enum member needs both a constant
 * and a dictionary line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Users
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly, in line with its
    /// internal Convert methods. It has no instance fields, so creating several instances changes
    /// nothing about the results.
    /// </summary>
    class SecurityPermissionIdToDbValueConverter
    {
        /// <summary>
        /// Its text is a prefix of every "Customer - Create ..." label further down. This does no
        /// harm, because reverse lookup compares whole strings: "Customer - Create ID" never
        /// matches this entry.
        /// </summary>
        private const string CustomerCreate = "Customer - Create";
        /// <summary>
        /// From here the Change labels follow the pattern "Customer - Change &lt;field&gt;", one
        /// per customer field. The exact text, not the constant name, is what Convert returns and
        /// what Convert(string) must receive, so changing a character changes which inputs are
        /// accepted.
        /// </summary>
        private const string CustomerChangeId = "Customer - Change ID";
        private const string CustomerChangeName = "Customer - Change Name";
        /// <summary>
        /// Name2 to Name4 have no space before the digit, unlike "Address 2" below. Matching is
        /// literal apart from letter case, so "Customer - Change Name 2" would not be found.
        /// </summary>
        private const string CustomerChangeName2 = "Customer - Change Name2";
        private const string CustomerChangeName3 = "Customer - Change Name3";
        private const string CustomerChangeName4 = "Customer - Change Name4";
        /// <summary>
        /// The contact-field labels are single-word or two-word suffixes. "E-mail" keeps its
        /// hyphen, so "Customer - Change Email" does not match this entry.
        /// </summary>
        private const string CustomerChangeFax = "Customer - Change Fax";
        private const string CustomerChangeMobilePhone = "Customer - Change Mobile phone";
        private const string CustomerChangePhone = "Customer - Change Phone";
        private const string CustomerChangeEmail = "Customer - Change E-mail";
        private const string CustomerChangeAddress = "Customer - Change Address";
        /// <summary>
        /// The text has a space before the 2, unlike the Name2 to Name4 labels, and the lookup
        /// keeps that difference.
        /// </summary>
        private const string CustomerChangeAddress2 = "Customer - Change Address 2";
        private const string CustomerChangeCity = "Customer - Change City";
        /// <summary>
        /// The constant is named Zip while its text reads "Post code". Callers converting from text
        /// must send the text form.
        /// </summary>
        private const string CustomerChangeZip = "Customer - Change Post code";
        private const string CustomerChangeCountry = "Customer - Change Country";
        private const string CustomerChangeState = "Customer - Change State";
        /// <summary>
        /// Likewise the District constant carries the text "Region". A lookup of "Customer - Change
        /// District" therefore finds no entry and throws.
        /// </summary>
        private const string CustomerChangeDistrict = "Customer - Change Region";
        private const string CustomerChangeWebPage = "Customer - Change WEB page";
        /// <summary>
        /// The text keeps the period in "reg.". Because case is ignored, "EU REG. CODE" matches,
        /// but a version without the period does not. Its dictionary key is spelled
        /// CustomerChangeEURegCode, which differs in case from this constant's name.
        /// </summary>
        private const string CustomerChangeEuRegCode = "Customer - Change EU reg. code";
        private const string CustomerChangeRegCode = "Customer - Change Reg number";
        /// <summary>
        /// Reserved text, decimal and integer labels come in pairs numbered 1 and 2. Each number
        /// has its own enum member and its own text in Items.
        /// </summary>
        private const string CustomerChangeTextField1 = "Customer - Change Reserved text 1";
        private const string CustomerChangeTextField2 = "Customer - Change Reserved text 2";
        private const string CustomerChangeDecimalField1 = "Customer - Change Reserved decimal 1";
        private const string CustomerChangeDecimalField2 = "Customer - Change Reserved decimal 2";
        private const string CustomerChangeIntegerField1 = "Customer - Change Reserved integer 1";
        private const string CustomerChangeIntegerField2 = "Customer - Change Reserved integer 2";
        /// <summary>
        /// General codelist labels run from 1 to 12 with no zero padding. "codelist 1" and
        /// "codelist 10" are still distinct, because the comparison covers the whole string rather
        /// than a prefix.
        /// </summary>
        private const string CustomerChangeCodelist1 = "Customer - Change General codelist 1";
        private const string CustomerChangeCodelist2 = "Customer - Change General codelist 2";
        private const string CustomerChangeCodelist3 = "Customer - Change General codelist 3";
        private const string CustomerChangeCodelist4 = "Customer - Change General codelist 4";
        private const string CustomerChangeCodelist5 = "Customer - Change General codelist 5";
        private const string CustomerChangeCodelist6 = "Customer - Change General codelist 6";
        private const string CustomerChangeCodelist7 = "Customer - Change General codelist 7";
        private const string CustomerChangeCodelist8 = "Customer - Change General codelist 8";
        private const string CustomerChangeCodelist9 = "Customer - Change General codelist 9";
        private const string CustomerChangeCodelist10 = "Customer - Change General codelist 10";
        private const string CustomerChangeCodelist11 = "Customer - Change General codelist 11";
        private const string CustomerChangeCodelist12 = "Customer - Change General codelist 12";
        /// <summary>
        /// This is the last field label of the unprefixed Change set. The sales-team and ST labels
        /// that follow are separate entries with their own keys.
        /// </summary>
        private const string CustomerChangeNote = "Customer - Change Note";
        /// <summary>
        /// The constant name mentions an assignment, but the text reads only "Sales team". In Items
        /// it is paired with SecurityPermissionId.CustomerChangeToSalesTeamAssignment.
        /// </summary>
        private const string CustomerChangeToSalesTeamAssignment = "Customer - Change Sales team";
        /// <summary>
        /// The ST labels repeat the general field labels with "ST" inserted after "Change". Each
        /// one is a separate entry from its unprefixed counterpart above.
        /// </summary>
        private const string CustomerChangeSTNote = "Customer - Change ST Note";
        /// <summary>
        /// Although the constant name contains ST, its text has no ST and reads "Customer - Change
        /// Visit frequency". Only this text is matched.
        /// </summary>
        private const string CustomerChangeSTVisitFrequency = "Customer - Change Visit frequency";
        private const string CustomerChangeSTTextField1 = "Customer - Change ST Reserved text 1";
        private const string CustomerChangeSTTextField2 = "Customer - Change ST Reserved text 2";
        private const string CustomerChangeSTDecimalField1 = "Customer - Change ST Reserved decimal 1";
        private const string CustomerChangeSTDecimalField2 = "Customer - Change ST Reserved decimal 2";
        private const string CustomerChangeSTIntegerField1 = "Customer - Change ST Reserved integer 1";
        private const string CustomerChangeSTIntegerField2 = "Customer - Change ST Reserved integer 2";
        /// <summary>
        /// ST codelist labels drop the word "General" and use lower-case "codelist" numbered 1 to
        /// 12. They stay distinct from the General codelist texts even when case is ignored.
        /// </summary>
        private const string CustomerChangeSTCodelist1 = "Customer - Change ST codelist 1";
        private const string CustomerChangeSTCodelist2 = "Customer - Change ST codelist 2";
        private const string CustomerChangeSTCodelist3 = "Customer - Change ST codelist 3";
        private const string CustomerChangeSTCodelist4 = "Customer - Change ST codelist 4";
        private const string CustomerChangeSTCodelist5 = "Customer - Change ST codelist 5";
        private const string CustomerChangeSTCodelist6 = "Customer - Change ST codelist 6";
        private const string CustomerChangeSTCodelist7 = "Customer - Change ST codelist 7";
        private const string CustomerChangeSTCodelist8 = "Customer - Change ST codelist 8";
        private const string CustomerChangeSTCodelist9 = "Customer - Change ST codelist 9";
        private const string CustomerChangeSTCodelist10 = "Customer - Change ST codelist 10";
        private const string CustomerChangeSTCodelist11 = "Customer - Change ST codelist 11";
        private const string CustomerChangeSTCodelist12 = "Customer - Change ST codelist 12";
        /// <summary>
        /// This label and the next two break the "Customer - Change/Create &lt;field&gt;" pattern.
        /// They still convert through the same Items table.
        /// </summary>
        private const string ApproveCustomers = "Customer - Approval rights";
        /// <summary>
        /// Its text uses a different prefix and a lower-case "access", while the next label
        /// capitalises "Access". Neither difference affects reverse lookup, which ignores case.
        /// </summary>
        private const string ActivityCalendarPlanning = "addOn-ActivityCalendarPlanning - access";
        private const string StoreRatingCalculation = "StoreRatingCalculation - Access";
        /// <summary>
        /// The order in which these constants are declared has no effect on lookups. Only the
        /// entries in Items decide what converts.
        /// </summary>
        private const string CustomerChangeVatCode = "Customer - Change VAT code";
        private const string CustomerChangeClassification = "Customer - Change Customer Classification";
        /// <summary>
        /// The Create labels mirror the Change set field by field, with "Create" in place of
        /// "Change". There is no "Create Name" label for "Change Name", and no Create label for the
        /// sales team.
        /// </summary>
        private const string CustomerCreateId = "Customer - Create ID";
        private const string CustomerCreateName2 = "Customer - Create Name2";
        private const string CustomerCreateName3 = "Customer - Create Name3";
        private const string CustomerCreateName4 = "Customer - Create Name4";
        private const string CustomerCreateFax = "Customer - Create Fax";
        private const string CustomerCreateMobilePhone = "Customer - Create Mobile phone";
        private const string CustomerCreatePhone = "Customer - Create Phone";
        private const string CustomerCreateEmail = "Customer - Create E-mail";
        private const string CustomerCreateAddress = "Customer - Create Address";
        private const string CustomerCreateAddress2 = "Customer - Create Address 2";
        private const string CustomerCreateCity = "Customer - Create City";
        private const string CustomerCreateZip = "Customer - Create Post code";
        private const string CustomerCreateCountry = "Customer - Create Country";
        private const string CustomerCreateState = "Customer - Create State";
        private const string CustomerCreateDistrict = "Customer - Create Region";
        private const string CustomerCreateWebPage = "Customer - Create WEB page";
        private const string CustomerCreateEuRegCode = "Customer - Create EU reg. code";
        private const string CustomerCreateRegCode = "Customer - Create Reg number";
        private const string CustomerCreateTextField1 = "Customer - Create Reserved text 1";
        private const string CustomerCreateTextField2 = "Customer - Create Reserved text 2";
        private const string CustomerCreateDecimalField1 = "Customer - Create Reserved decimal 1";
        private const string CustomerCreateDecimalField2 = "Customer - Create Reserved decimal 2";
        private const string CustomerCreateIntegerField1 = "Customer - Create Reserved integer 1";
        private const string CustomerCreateIntegerField2 = "Customer - Create Reserved integer 2";
        private const string CustomerCreateCodelist1 = "Customer - Create General codelist 1";
        private const string CustomerCreateCodelist2 = "Customer - Create General codelist 2";
        private const string CustomerCreateCodelist3 = "Customer - Create General codelist 3";
        private const string CustomerCreateCodelist4 = "Customer - Create General codelist 4";
        private const string CustomerCreateCodelist5 = "Customer - Create General codelist 5";
        private const string CustomerCreateCodelist6 = "Customer - Create General codelist 6";
        private const string CustomerCreateCodelist7 = "Customer - Create General codelist 7";
        private const string CustomerCreateCodelist8 = "Customer - Create General codelist 8";
        private const string CustomerCreateCodelist9 = "Customer - Create General codelist 9";
        private const string CustomerCreateCodelist10 = "Customer - Create General codelist 10";
        private const string CustomerCreateCodelist11 = "Customer - Create General codelist 11";
        private const string CustomerCreateCodelist12 = "Customer - Create General codelist 12";
        /// <summary>
        /// As with the Change set, the note label ends the unprefixed Create fields. The
        /// ST-prefixed Create labels follow.
        /// </summary>
        private const string CustomerCreateNote = "Customer - Create Note";
        /// <summary>
        /// The ST Create labels follow the same text pattern as the ST Change labels, with "Create"
        /// in place of "Change".
        /// </summary>
        private const string CustomerCreateSTNote = "Customer - Create ST Note";
        /// <summary>
        /// As with its Change counterpart, the text has no ST even though the constant name has it.
        /// </summary>
        private const string CustomerCreateSTVisitFrequency = "Customer - Create Visit frequency";
        private const string CustomerCreateSTTextField1 = "Customer - Create ST Reserved text 1";
        private const string CustomerCreateSTTextField2 = "Customer - Create ST Reserved text 2";
        private const string CustomerCreateSTDecimalField1 = "Customer - Create ST Reserved decimal 1";
        private const string CustomerCreateSTDecimalField2 = "Customer - Create ST Reserved decimal 2";
        private const string CustomerCreateSTIntegerField1 = "Customer - Create ST Reserved integer 1";
        private const string CustomerCreateSTIntegerField2 = "Customer - Create ST Reserved integer 2";
        private const string CustomerCreateSTCodelist1 = "Customer - Create ST codelist 1";
        private const string CustomerCreateSTCodelist2 = "Customer - Create ST codelist 2";
        private const string CustomerCreateSTCodelist3 = "Customer - Create ST codelist 3";
        private const string CustomerCreateSTCodelist4 = "Customer - Create ST codelist 4";
        private const string CustomerCreateSTCodelist5 = "Customer - Create ST codelist 5";
        private const string CustomerCreateSTCodelist6 = "Customer - Create ST codelist 6";
        private const string CustomerCreateSTCodelist7 = "Customer - Create ST codelist 7";
        private const string CustomerCreateSTCodelist8 = "Customer - Create ST codelist 8";
        private const string CustomerCreateSTCodelist9 = "Customer - Create ST codelist 9";
        private const string CustomerCreateSTCodelist10 = "Customer - Create ST codelist 10";
        private const string CustomerCreateSTCodelist11 = "Customer - Create ST codelist 11";
        private const string CustomerCreateSTCodelist12 = "Customer - Create ST codelist 12";
        /// <summary>
        /// VAT code and Classification exist in both Change and Create forms. Each form has its own
        /// dictionary entry.
        /// </summary>
        private const string CustomerCreateVatCode = "Customer - Create VAT code";
        /// <summary>
        /// Its text and the matching Change text differ only in the verb. That is enough to keep
        /// them apart under full-string comparison.
        /// </summary>
        private const string CustomerCreateClassification = "Customer - Create Customer Classification";

        /// <summary>
        /// Built once by the static field initializer and only read afterwards, so concurrent reads
        /// need no locking. A duplicated key would make Add throw during type initialization, and
        /// the class would then fail on first use with a TypeInitializationException. Values should
        /// also stay unique when case is ignored, because Convert(string) returns whichever
        /// matching entry the enumeration reaches first.
        /// </summary>
        private static readonly Dictionary<SecurityPermissionId, string> Items = new Dictionary<SecurityPermissionId, string>
        {
            {SecurityPermissionId.CustomerCreate, CustomerCreate},
            {SecurityPermissionId.CustomerChangeId, CustomerChangeId},
            {SecurityPermissionId.CustomerChangeName, CustomerChangeName},
            {SecurityPermissionId.CustomerChangeName2, CustomerChangeName2},
            {SecurityPermissionId.CustomerChangeName3, CustomerChangeName3},
            {SecurityPermissionId.CustomerChangeName4, CustomerChangeName4},
            {SecurityPermissionId.CustomerChangeFax, CustomerChangeFax},
            {SecurityPermissionId.CustomerChangeMobilePhone, CustomerChangeMobilePhone},
            {SecurityPermissionId.CustomerChangePhone, CustomerChangePhone},
            {SecurityPermissionId.CustomerChangeEmail, CustomerChangeEmail},
            {SecurityPermissionId.CustomerChangeAddress, CustomerChangeAddress},
            {SecurityPermissionId.CustomerChangeAddress2, CustomerChangeAddress2},
            {SecurityPermissionId.CustomerChangeCity, CustomerChangeCity},
            {SecurityPermissionId.CustomerChangeZip, CustomerChangeZip},
            {SecurityPermissionId.CustomerChangeCountry, CustomerChangeCountry},
            {SecurityPermissionId.CustomerChangeState, CustomerChangeState},
            {SecurityPermissionId.CustomerChangeDistrict, CustomerChangeDistrict},
            {SecurityPermissionId.CustomerChangeWebPage, CustomerChangeWebPage},
            {SecurityPermissionId.CustomerChangeEURegCode, CustomerChangeEuRegCode},
            {SecurityPermissionId.CustomerChangeRegCode, CustomerChangeRegCode},
            {SecurityPermissionId.CustomerChangeTextField1, CustomerChangeTextField1},
            {SecurityPermissionId.CustomerChangeTextField2, CustomerChangeTextField2},
            {SecurityPermissionId.CustomerChangeDecimalField1, CustomerChangeDecimalField1},
            {SecurityPermissionId.CustomerChangeDecimalField2, CustomerChangeDecimalField2},
            {SecurityPermissionId.CustomerChangeIntegerField1, CustomerChangeIntegerField1},
            {SecurityPermissionId.CustomerChangeIntegerField2, CustomerChangeIntegerField2},
            {SecurityPermissionId.CustomerChangeCodelist1, CustomerChangeCodelist1},
            {SecurityPermissionId.CustomerChangeCodelist2, CustomerChangeCodelist2},
            {SecurityPermissionId.CustomerChangeCodelist3, CustomerChangeCodelist3},
            {SecurityPermissionId.CustomerChangeCodelist4, CustomerChangeCodelist4},
            {SecurityPermissionId.CustomerChangeCodelist5, CustomerChangeCodelist5},
            {SecurityPermissionId.CustomerChangeCodelist6, CustomerChangeCodelist6},
            {SecurityPermissionId.CustomerChangeCodelist7, CustomerChangeCodelist7},
            {SecurityPermissionId.CustomerChangeCodelist8, CustomerChangeCodelist8},
            {SecurityPermissionId.CustomerChangeCodelist9, CustomerChangeCodelist9},
            {SecurityPermissionId.CustomerChangeCodelist10, CustomerChangeCodelist10},
            {SecurityPermissionId.CustomerChangeCodelist11, CustomerChangeCodelist11},
            {SecurityPermissionId.CustomerChangeCodelist12, CustomerChangeCodelist12},
            {SecurityPermissionId.CustomerChangeNote, CustomerChangeNote},
            {SecurityPermissionId.CustomerChangeVatCode, CustomerChangeVatCode},
            {
                SecurityPermissionId.CustomerChangeToSalesTeamAssignment,
                CustomerChangeToSalesTeamAssignment
            },
            {SecurityPermissionId.CustomerChangeSTNote, CustomerChangeSTNote},
            {SecurityPermissionId.CustomerChangeSTVisitFrequency, CustomerChangeSTVisitFrequency},
            {SecurityPermissionId.CustomerChangeSTTextField1, CustomerChangeSTTextField1},
            {SecurityPermissionId.CustomerChangeSTTextField2, CustomerChangeSTTextField2},
            {SecurityPermissionId.CustomerChangeSTDecimalField1, CustomerChangeSTDecimalField1},
            {SecurityPermissionId.CustomerChangeSTDecimalField2, CustomerChangeSTDecimalField2},
            {SecurityPermissionId.CustomerChangeSTIntegerField1, CustomerChangeSTIntegerField1},
            {SecurityPermissionId.CustomerChangeSTIntegerField2, CustomerChangeSTIntegerField2},
            {SecurityPermissionId.CustomerChangeSTCodelist1, CustomerChangeSTCodelist1},
            {SecurityPermissionId.CustomerChangeSTCodelist2, CustomerChangeSTCodelist2},
            {SecurityPermissionId.CustomerChangeSTCodelist3, CustomerChangeSTCodelist3},
            {SecurityPermissionId.CustomerChangeSTCodelist4, CustomerChangeSTCodelist4},
            {SecurityPermissionId.CustomerChangeSTCodelist5, CustomerChangeSTCodelist5},
            {SecurityPermissionId.CustomerChangeSTCodelist6, CustomerChangeSTCodelist6},
            {SecurityPermissionId.CustomerChangeSTCodelist7, CustomerChangeSTCodelist7},
            {SecurityPermissionId.CustomerChangeSTCodelist8, CustomerChangeSTCodelist8},
            {SecurityPermissionId.CustomerChangeSTCodelist9, CustomerChangeSTCodelist9},
            {SecurityPermissionId.CustomerChangeSTCodelist10, CustomerChangeSTCodelist10},
            {SecurityPermissionId.CustomerChangeSTCodelist11, CustomerChangeSTCodelist11},
            {SecurityPermissionId.CustomerChangeSTCodelist12, CustomerChangeSTCodelist12},
            {SecurityPermissionId.ApproveCustomers, ApproveCustomers},
            {SecurityPermissionId.ActivityCalendarPlanning, ActivityCalendarPlanning},
            {SecurityPermissionId.StoreRatingCalculation, StoreRatingCalculation},
            {SecurityPermissionId.CustomerCreateId, CustomerCreateId},
            {SecurityPermissionId.CustomerCreateName2, CustomerCreateName2},
            {SecurityPermissionId.CustomerCreateName3, CustomerCreateName3},
            {SecurityPermissionId.CustomerCreateName4, CustomerCreateName4},
            {SecurityPermissionId.CustomerCreateFax, CustomerCreateFax},
            {SecurityPermissionId.CustomerCreateMobilePhone, CustomerCreateMobilePhone},
            {SecurityPermissionId.CustomerCreatePhone, CustomerCreatePhone},
            {SecurityPermissionId.CustomerCreateEmail, CustomerCreateEmail},
            {SecurityPermissionId.CustomerCreateAddress, CustomerCreateAddress},
            {SecurityPermissionId.CustomerCreateAddress2, CustomerCreateAddress2},
            {SecurityPermissionId.CustomerCreateCity, CustomerCreateCity},
            {SecurityPermissionId.CustomerCreateZip, CustomerCreateZip},
            {SecurityPermissionId.CustomerCreateCountry, CustomerCreateCountry},
            {SecurityPermissionId.CustomerCreateState, CustomerCreateState},
            {SecurityPermissionId.CustomerCreateDistrict, CustomerCreateDistrict},
            {SecurityPermissionId.CustomerCreateWebPage, CustomerCreateWebPage},
            {SecurityPermissionId.CustomerCreateEURegCode, CustomerCreateEuRegCode},
            {SecurityPermissionId.CustomerCreateRegCode, CustomerCreateRegCode},
            {SecurityPermissionId.CustomerCreateTextField1, CustomerCreateTextField1},
            {SecurityPermissionId.CustomerCreateTextField2, CustomerCreateTextField2},
            {SecurityPermissionId.CustomerCreateDecimalField1, CustomerCreateDecimalField1},
            {SecurityPermissionId.CustomerCreateDecimalField2, CustomerCreateDecimalField2},
            {SecurityPermissionId.CustomerCreateIntegerField1, CustomerCreateIntegerField1},
            {SecurityPermissionId.CustomerCreateIntegerField2, CustomerCreateIntegerField2},
            {SecurityPermissionId.CustomerCreateCodelist1, CustomerCreateCodelist1},
            {SecurityPermissionId.CustomerCreateCodelist2, CustomerCreateCodelist2},
            {SecurityPermissionId.CustomerCreateCodelist3, CustomerCreateCodelist3},
            {SecurityPermissionId.CustomerCreateCodelist4, CustomerCreateCodelist4},
            {SecurityPermissionId.CustomerCreateCodelist5, CustomerCreateCodelist5},
            {SecurityPermissionId.CustomerCreateCodelist6, CustomerCreateCodelist6},
            {SecurityPermissionId.CustomerCreateCodelist7, CustomerCreateCodelist7},
            {SecurityPermissionId.CustomerCreateCodelist8, CustomerCreateCodelist8},
            {SecurityPermissionId.CustomerCreateCodelist9, CustomerCreateCodelist9},
            {SecurityPermissionId.CustomerCreateCodelist10, CustomerCreateCodelist10},
            {SecurityPermissionId.CustomerCreateCodelist11, CustomerCreateCodelist11},
            {SecurityPermissionId.CustomerCreateCodelist12, CustomerCreateCodelist12},
            {SecurityPermissionId.CustomerCreateNote, CustomerCreateNote},
            {SecurityPermissionId.CustomerCreateVatCode, CustomerCreateVatCode},
            {SecurityPermissionId.CustomerCreateSTNote, CustomerCreateSTNote},
            {SecurityPermissionId.CustomerCreateSTVisitFrequency, CustomerCreateSTVisitFrequency},
            {SecurityPermissionId.CustomerCreateSTTextField1, CustomerCreateSTTextField1},
            {SecurityPermissionId.CustomerCreateSTTextField2, CustomerCreateSTTextField2},
            {SecurityPermissionId.CustomerCreateSTDecimalField1, CustomerCreateSTDecimalField1},
            {SecurityPermissionId.CustomerCreateSTDecimalField2, CustomerCreateSTDecimalField2},
            {SecurityPermissionId.CustomerCreateSTIntegerField1, CustomerCreateSTIntegerField1},
            {SecurityPermissionId.CustomerCreateSTIntegerField2, CustomerCreateSTIntegerField2},
            {SecurityPermissionId.CustomerCreateSTCodelist1, CustomerCreateSTCodelist1},
            {SecurityPermissionId.CustomerCreateSTCodelist2, CustomerCreateSTCodelist2},
            {SecurityPermissionId.CustomerCreateSTCodelist3, CustomerCreateSTCodelist3},
            {SecurityPermissionId.CustomerCreateSTCodelist4, CustomerCreateSTCodelist4},
            {SecurityPermissionId.CustomerCreateSTCodelist5, CustomerCreateSTCodelist5},
            {SecurityPermissionId.CustomerCreateSTCodelist6, CustomerCreateSTCodelist6},
            {SecurityPermissionId.CustomerCreateSTCodelist7, CustomerCreateSTCodelist7},
            {SecurityPermissionId.CustomerCreateSTCodelist8, CustomerCreateSTCodelist8},
            {SecurityPermissionId.CustomerCreateSTCodelist9, CustomerCreateSTCodelist9},
            {SecurityPermissionId.CustomerCreateSTCodelist10, CustomerCreateSTCodelist10},
            {SecurityPermissionId.CustomerCreateSTCodelist11, CustomerCreateSTCodelist11},
            {SecurityPermissionId.CustomerCreateSTCodelist12, CustomerCreateSTCodelist12},
            {SecurityPermissionId.CustomerChangeClassification, CustomerChangeClassification},
            {SecurityPermissionId.CustomerCreateClassification, CustomerCreateClassification}
        };

        /// <summary>
        /// Maps an enum member to its label by hashed lookup. For example, CustomerChangeZip yields
        /// "Customer - Change Post code".
        /// </summary>
        internal string Convert(SecurityPermissionId permissionId)
        {
            // The indexer throws KeyNotFoundException for any SecurityPermissionId missing from
            // Items, including values cast from arbitrary integers. No default text is returned.
            return Items[permissionId];
        }

        /// <summary>
        /// Reverse mapping: walks the entries of Items until one value equals the input under
        /// ordinal, case-insensitive comparison, then returns that entry's key. For example,
        /// "customer - change post code" matches "Customer - Change Post code" and yields
        /// CustomerChangeZip.
        /// </summary>
        internal SecurityPermissionId Convert(string permissionId)
        {
            // First throws InvalidOperationException when nothing matches. This includes null
            // input, because String.Compare orders null before any non-null string and so never
            // returns 0 for it. Whitespace is not trimmed, so " Customer - Create" also fails.
            // Each call costs a linear scan of the table.
            return Items.First(x => String.Compare(permissionId, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
