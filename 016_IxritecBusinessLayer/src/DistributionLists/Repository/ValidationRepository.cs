/*
 * Runs the validation rules for a personal distribution list and gathers the failures into a
 * DistributionListValidation. Two checks run in order, one for a non-empty name and one for a name
 * not used by another private list, and both record their failures as errors, so either one makes
 * Result false. Both checks always run, so an empty name also triggers the uniqueness query.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.DistributionLists.Repository
{
    internal class ValidationRepository
    {
        // param distlName - @distlName, distId
        private const string NameIsUniqueStatement = @"
         select count(DISTL_ID)
         from DistributionList
         where DISTL_Private = 1 
            and DISTL_Name = @distlName
            and DISTL_ID is not @distId";

        internal DistributionListValidation GetDistributionListValidation(PersonalDistributionList distributionList)
        {
            var distributionListValidation = new DistributionListValidation();

            this.ValidationMandatoryFieldHasNoValue(distributionListValidation,
                                            ValidationResultType.Error,
                                            distributionList);

            this.ValidationNameIsUnique(distributionListValidation,
                                        ValidationResultType.Error,
                                        distributionList);

            return distributionListValidation;
        }

        private void ValidationNameIsUnique(DistributionListValidation validation, ValidationResultType validationResultType,
                                            PersonalDistributionList distributionList)
        {
            // distId is null for a list that has not been saved.
            var count = DatabaseContext.Current.Database.ExecuteScalar<int>(NameIsUniqueStatement, true,
                                                                     new DbStringParameter("distlName",
                                                                                           distributionList.Name, true),
                                                                     new DbIntParameter("distId",
                                                                                        distributionList.
                                                                                            DistributionListInternalId));

            // Any count above zero is a clash, and the result does not say how many other lists
            // share the name.
            if (count != 0)
            {
                var validationResult = new DistributionListValidationResult(validationResultType,
                                                                            DistributionListValidationFailure.
                                                                                NameIsAlreadyUsed);
                validation.AddFailedValidation(validationResult);
            }
        }

        private void ValidationMandatoryFieldHasNoValue(DistributionListValidation validation,
                                                        ValidationResultType validationResultType,
                                                        PersonalDistributionList distributionList)
        {
            // Null, empty and whitespace-only names, such as three spaces, all fail.
            if (string.IsNullOrWhiteSpace(distributionList.Name))
            {
                var validationResult = new DistributionListValidationResult(validationResultType,
                                                                            DistributionListValidationFailure.
                                                                                MandatoryFieldHasNoValue);
                validation.AddFailedValidation(validationResult);
            }
        }
    }
}
