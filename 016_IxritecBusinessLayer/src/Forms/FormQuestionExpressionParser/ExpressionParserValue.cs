/*
 * Resolves macro keywords to concrete values from two sources: the customer and sales-team data
 * given at construction, and the dictionary of form questions. Customer keywords map to fixed
 * fields of the customer record, customer-ST keywords to sales-team-specific fields, and
 * general-info keywords trigger a database load filtered by type. Form-answer keywords select
 * questions by Id and return the first non-null answer, formatted by question type. Unknown
 * keywords, or a missing customer record, yield null in every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.GeneralInfo;

namespace Ixritec.BusinessLayer.Forms.FormQuestionExpressionParser
{
   internal class ExpressionParserValue
   {
      /// <summary>
      /// Keyed by int; lookups below scan Values by question Id rather than using the key.
      /// </summary>
      private readonly Dictionary<int, FormQuestion> _formQuestions;
      private readonly CustomerSTData _customerSTData;
      internal ExpressionParserValue(CustomerSTData customerSTData, Dictionary<int, FormQuestion> formQuestions )
      {
         _customerSTData = customerSTData;
         _formQuestions = formQuestions;
      }

      /// <summary>
      /// Matches the keyword case-insensitively against a fixed list of names; each name returns
      /// one customer field, and "Address" maps to Address1.
      /// </summary>
      internal object GetCustomerValue(string keyWord)
      {
         object result = null;

         // With no customer data every keyword yields null instead of failing.
         if (_customerSTData != null)
         {
            if ("RealId".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Id;
            }
            else if ("Name".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Name;
            }
            else if ("Name2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Name2;
            }
            else if ("Name3".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Name3;
            }
            else if ("Name4".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Name4;
            }
            else if ("Address".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Address1;
            }
            else if ("Address2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Address2;
            }
            else if ("City".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.City;
            }
            else if ("ZIP".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Zip;
            }
            else if ("District".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.District;
            }
            else if ("Country".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Country;
            }
            else if ("State".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.State;
            }
            else if ("Phone".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Phone;
            }
            else if ("Mobile".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Mobile;
            }
            else if ("Email".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Email;
            }
            else if ("ILN".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.InternationalLocationNumber;
            }
            else if ("VATCode".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.VatCode;
            }
            else if ("RegCode".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.RegistrationCode;
            }
            else if ("EURegCode".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.EuRegistrationCode;
            }
            else if ("Account".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Account;
            }
            else if ("ReservedText".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.TextField1;
            }
            else if ("ReservedText2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.TextField2;
            }
            else if ("ReservedInteger".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.IntegerField1;
            }
            else if ("ReservedInteger2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.IntegerField2;
            }
            else if ("ReservedDecimal".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.DecimalField1;
            }
            else if ("ReservedDecimal2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.DecimalField2;
            }
            else if ("Codelist1".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               // The null-conditional returns null when no code list value is set on the customer.
               result = _customerSTData.Customer.Codelist1Value?.Value;
            }
            else if ("Codelist2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Codelist2Value?.Value;
            }
            else if ("Codelist3".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Codelist3Value?.Value;
            }
            else if ("Codelist4".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Codelist4Value?.Value;
            }
            else if ("Codelist5".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Codelist5Value?.Value;
            }
            else if ("Codelist6".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.Customer.Codelist6Value?.Value;
            }
            
         }
         return result;
      }

      /// <summary>
      /// Only covers the sales-team-level reserved fields and the preferred wholesaler; customer
      /// fields with the same names are read by GetCustomerValue instead.
      /// </summary>
      internal object GetCustomerSTValue(string keyWord)
      {
         object result = null;

         if (_customerSTData != null)
         {
            if ("ReservedText".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STTextField;
            }
            else if ("ReservedText2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STTextField2;
            }
            else if ("ReservedInteger".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STIntegerField;
            }
            else if ("ReservedInteger2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STIntegerField2;
            }
            else if ("ReservedDecimal".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STDecimalField;
            }
            else if ("ReservedDecimal2".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               result = _customerSTData.STDecimalField2;
            }
            else if ("DefaultWholesalerID".Equals(keyWord, StringComparison.OrdinalIgnoreCase))
            {
               // Returns the wholesaler's internal id as a string, or null when there is no
               // preferred wholesaler.
               result = _customerSTData.PreferredWholesaler?.CustomerInternalId.ToString();
            }
         }
         return result;
      }

      /// <summary>
      /// Hits the database on every call: loads the customer's general info for the current sales
      /// team, filtered to the type named by the keyword, and returns the first usable answer.
      /// </summary>
      internal object GetCustomerGenInfoValue(string keyWord)
      {
         object result = null;

         if (_customerSTData != null)
         {
            // The keyword is used as the general-info type filter, so it must equal the stored
            // type identifier.
            GenInfoCollectionFilterBuilder genInfocollectionFilterBuilder = new GenInfoCollectionFilterBuilder();
            genInfocollectionFilterBuilder.FilterOnlyGenInfoWithType(keyWord);
            GenInfoCollection genInfoCollection = new GenInfoCollection(
               GenInfoReference.Customer,
               _customerSTData.Customer.CustomerInternalId.ToString(), null,
               _customerSTData.SalesTeam.SalesTeamInternalId,
               true, false);
            genInfoCollection.LoadItems(genInfocollectionFilterBuilder);
            
            // Only Text, Decimal and Logical items produce a value; items of other types are
            // skipped.
            foreach (GenInfo item in genInfoCollection)
            {
               switch (item.Type)
               {
                  case GenInfoType.Text:
                     result = ((GenInfoOfTypeText)item).Answer;
                     break;
                  case GenInfoType.Decimal:
                     result = ((GenInfoOfTypeDecimal)item).Answer;
                     break;
                  case GenInfoType.Logical:
                     result = ((GenInfoOfTypeLogical)item).Answer;
                     break;
               }

               // Stops at the first item with a non-null answer, so later items of the same type
               // are ignored.
               if (result != null)
               {
                  break;
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Returns the first matching question's answer that is not null, shaped by question type:
      /// names for product, customer, wholesaler and contact answers, option values for choice
      /// answers, raw AnswerData for photos.
      /// </summary>
      internal object GetFormAnswerValue(string keyWord,int? seqNoOfDependentQuestion)
      {
         object result = null;

         // The filter keeps only questions whose Id equals the keyword and that have answer data,
         // and, when a sequence number is given, only questions that come before it.
         foreach (var formQuestion in _formQuestions.Values.Where(GetQuestionCondition(keyWord, seqNoOfDependentQuestion)))
         {
            switch (formQuestion.Type)
            {
               case FormQuestionType.Text:
                  result = ((TextFormQuestion)formQuestion).Answer;
                  break;
               case FormQuestionType.Numeric:
                  result = ((NumericFormQuestion)formQuestion).Answer;
                  break;
               // Joins selected option values with ", "; options A and B give "A, B, ", which is
               // trimmed to "A, B".
               case FormQuestionType.ManyFromMany:
                  if(((ManyFromManyFormQuestion)formQuestion).Answer != null)
                  {
                     foreach (var option in ((ManyFromManyFormQuestion)formQuestion).Answer)
                     {
                        // Adding a string to a null object yields the string, so the first option
                        // needs no special case.
                        result = result + option.Value + ", ";
                     }

                     // An empty selection leaves result null, so Substring is not reached with an
                     // empty string.
                     if (result != null)
                     {
                        result = ((string)result).Substring(0,((string)result).Length - 2);
                     }
                  }
                  break;
               case FormQuestionType.OneFromMany:
                  result = ((OneFromManyFormQuestion)formQuestion).Answer?.Value;
                  break;
               case FormQuestionType.Date:
                  result = ((DateFormQuestion)formQuestion).Answer;
                  break;
               case FormQuestionType.Logical:
                  result = ((LogicalFormQuestion)formQuestion).Answer;
                  break;
               case FormQuestionType.Product:
                  result = ((ProductFormQuestion)formQuestion).Answer?.Name;

                  break;
               case FormQuestionType.Customer:
                  result = ((CustomerFormQuestion)formQuestion).Answer?.Name;
                  break;
               // Photo answers are returned as the stored answer data rather than a typed answer.
               case FormQuestionType.Photo:
                  result = formQuestion.AnswerData;
                  break;
               case FormQuestionType.Wholesaler:
                  result = ((WholesalerFormQuestion)formQuestion).Answer?.Name;

                  break;
               case FormQuestionType.Calculated:
                  result = ((CalculatedFormQuestion)formQuestion).Answer;
                  break;
               case FormQuestionType.CustomerContact:
                  result = ((CustomerContactFormQuestion)formQuestion).Answer?.Name;
                  break;
            }

            // A question whose typed answer is null does not end the search; the next question
            // with the same Id is tried.
            if (result != null)
            {
               break;
            }
         }
         return result;
      }

      /// <summary>
      /// Builds the question filter used by GetFormAnswerValue; Id is compared with ==, which is
      /// case-sensitive, unlike the keyword checks above.
      /// </summary>
      private Func<FormQuestion,bool> GetQuestionCondition(string keyWord,int? seqNoOfDependentQuestion)
      {
         Func<FormQuestion, bool> condition;
         if (seqNoOfDependentQuestion != null)
         {
            // With seqNoOfDependentQuestion 5, questions with SeqNo 1 to 4 qualify and 5 onward do
            // not, so a question only sees answers that come before it.
            condition = question => question.SeqNo < seqNoOfDependentQuestion && question.Id == keyWord && question.AnswerData != null;
         }
         else
         {
            condition = question => question.Id == keyWord && question.AnswerData != null;
         }

         return condition;
      }
   }
}
