/*
 * Checks a driver's log before it is saved and collects each failed rule into one
 * DriversLogValidation. The three public entry points differ in which checks they run: new final
 * logs, in-progress logs being finished, and new in-progress logs. The checks cover mandatory
 * properties found by reflection and another open log for the user. They also cover start mileage
 * against end mileage, the date and start mileage against the car's stored mileage and latest
 * finished log, and the log's expenses. Whether some failures count as an Error or a Warning
 * depends on the user's DriverLogCheckMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars.Repository
{
	internal class DriversLogValidationRepository
	{
		#region Const
		/// <summary>
		/// A log counts as in progress when its end mileage is null; the query only tests whether
		/// such a row exists for the user.
		/// </summary>
		private const string ExistsDriversLogIsInProgressStatement = @"
         select 1
           from CarBook
          where CarBook.CB_MileageAtEnd is null
            and CarBook.USR_ID = @userId ";

        /// <summary>
        /// Appended only when a date is given; the parameter name here must stay the same as the
        /// one bound in ExistsDriversLogInProgress.
        /// </summary>
        private const string CheckDateStatement = @"
            and CarBook.CB_DATE = @chekDate";

        /// <summary>
        /// The left outer join still returns the car row when it has no finished log, with LastDate
        /// null in that case. The descending sort puts the latest date first, and for equal dates
        /// the highest start mileage first. The top-one query reads only that row.
        /// </summary>
        private const string DateAndMileageAtStartAsLastDriversLogStatement = @"
         select Car.CAR_InitialMileage as InitialMileage,
                Car.CAR_CurrentMileage as CurrentMileage,
                CarBook.CB_Date as LastDate
           from Car
                left outer join CarBook 
                  on CarBook.CAR_ID = Car.CAR_ID 
                 and CarBook.CB_MileageAtEnd is not null
          where Car.CAR_ID = @carId
            order by CarBook.CB_Date desc, CarBook.CB_MileageAtStart desc";
		#endregion

		#region Internal methods
		internal bool ExistsDriversLogInProgress(User user, DateTime? date)
		{
			// The date parameter is bound in every case, even when the date clause is not
			// appended.
			using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsDriversLogIsInProgressStatement + (date.HasValue ? CheckDateStatement : string.Empty), true,
				new DbIntParameter("userId", user.UserInternalId), new DbDateParameter("chekDate", date)))
			{
				return row != null;
			}
		}

		/// <summary>
		/// A new final log runs all five checks. Because no date is passed, any open log of the
		/// user on any date blocks it.
		/// </summary>
		internal DriversLogValidation ValidateAsFinal(NewDriversLog driversLog)
		{
			DriversLogValidation result = new DriversLogValidation();
			this.CheckMandatoryFieldForFinalHasNoValue(driversLog, result);
			this.CheckAnotherDriversLogIsInProgress(driversLog.User, result);
			this.CheckMileageAtStartIsLessAsMileageAtEnd(driversLog.MileageAtStart, driversLog.MileageAtEnd, result, driversLog.User, false);
			this.CheckDateAndMileageAtStartAsLastDriversLog(driversLog, result);
			this.CheckOneOrMoreExpenseValidationsFailed(driversLog, driversLog.Expenses, driversLog.User, result);
			return result;
		}

		/// <summary>
		/// The log being finished is itself in progress, so the other-open-log check and the check
		/// against the last log are skipped. The mileage check is called with true, so its failure
		/// can be lowered to a warning.
		/// </summary>
		internal DriversLogValidation ValidateAsFinal(InProgressDriversLog driversLog)
		{
			DriversLogValidation result = new DriversLogValidation();
			this.CheckMandatoryFieldForFinalHasNoValue(driversLog, result);
			this.CheckMileageAtStartIsLessAsMileageAtEnd(driversLog.MileageAtStart, driversLog.MileageAtEnd, result, driversLog.User, true);
			this.CheckOneOrMoreExpenseValidationsFailed(driversLog, driversLog.Expenses, driversLog.User, result);
			return result;
		}

		/// <summary>
		/// A new in-progress log has no end mileage to compare, and another open log only blocks it
		/// when it has the same date. If Date is null, the check looks at every date.
		/// </summary>
		internal DriversLogValidation ValidateAsInProgress(NewDriversLog driversLog)
		{
			DriversLogValidation result = new DriversLogValidation();
			this.CheckMandatoryFieldForInProgressHasNoValue(driversLog, result);
			this.CheckAnotherDriversLogIsInProgress(driversLog.User, result, driversLog.Date);
			this.CheckDateAndMileageAtStartAsLastDriversLog(driversLog, result);
			this.CheckOneOrMoreExpenseValidationsFailed(driversLog, driversLog.Expenses, driversLog.User, result);
			return result;
		}
		#endregion

		#region Private methods
		private void CheckAnotherDriversLogIsInProgress(User user, DriversLogValidation result, DateTime? date = null)
		{
			if (this.ExistsDriversLogInProgress(user, date))
			{
				DriversLogValidationResult validation = new DriversLogValidationResult(ValidationResultType.Error, DriversLogValidationFailure.AnotherDriversLogIsInProgress);
				result.AddFailedValidation(validation);
			}
		}

		/// <summary>
		/// The check stops at the first property whose attribute check fails and adds a single
		/// failure no matter how many properties are empty. Strings must hold non-whitespace text;
		/// other values only need to be non-null, so a boxed value type such as an int holding 0
		/// passes.
		/// </summary>
		private void CheckMandatoryFieldForFinalHasNoValue(DriversLog driversLog, DriversLogValidation result)
		{
			bool valueValidation = true;
			foreach (PropertyInfo propertyInfo in driversLog.GetType().GetRuntimeProperties())
			{
				foreach (Attribute attribute in propertyInfo.GetCustomAttributes(true))
				{
					if (attribute is MandatoryFieldForFinal)
					{
						if (propertyInfo.PropertyType == typeof(string))
						{
							valueValidation = propertyInfo.GetValue(driversLog) != null && !string.IsNullOrWhiteSpace(propertyInfo.GetValue(driversLog).ToString());
						}
						else
						{
							valueValidation = propertyInfo.GetValue(driversLog) != null;
						}
					}
				}

				if (valueValidation == false)
				{
					break;
				}
			}

			if (!valueValidation)
			{
				DriversLogValidationResult validation = new DriversLogValidationResult(ValidationResultType.Error, DriversLogValidationFailure.MandatoryFieldHasNoValue);
				result.AddFailedValidation(validation);
			}
		}

		/// <summary>
		/// Same rules as the final-log check, but driven by the MandatoryFieldForInProgress
		/// attribute.
		/// </summary>
		private void CheckMandatoryFieldForInProgressHasNoValue(NewDriversLog driversLog, DriversLogValidation result)
		{
			bool valueValidation = true;
			foreach (PropertyInfo propertyInfo in driversLog.GetType().GetRuntimeProperties())
			{
				foreach (Attribute attribute in propertyInfo.GetCustomAttributes(true))
				{
					if (attribute is MandatoryFieldForInProgress)
					{
						if (propertyInfo.PropertyType == typeof(string))
						{
							valueValidation = propertyInfo.GetValue(driversLog) != null && !string.IsNullOrWhiteSpace(propertyInfo.GetValue(driversLog).ToString());
						}
						else
						{
							valueValidation = propertyInfo.GetValue(driversLog) != null;
						}
					}
				}

				if (valueValidation == false)
				{
					break;
				}
			}

			if (!valueValidation)
			{
				DriversLogValidationResult validation = new DriversLogValidationResult(ValidationResultType.Error, DriversLogValidationFailure.MandatoryFieldHasNoValue);
				result.AddFailedValidation(validation);
			}
		}

		/// <summary>
		/// Runs only when both values are present, and equal values pass. For example, a start of
		/// 1000 and an end of 900 fail. That failure is always an Error for a new log; for a log
		/// being finished it is a Warning when the user's mode is Warning.
		/// </summary>
		private void CheckMileageAtStartIsLessAsMileageAtEnd(int? mileageAtStart, int? mileageAtEnd, DriversLogValidation result, User user, bool isInProgressDriversLog)
		{
			if (mileageAtStart.HasValue && mileageAtEnd.HasValue)
			{
				if (mileageAtStart > mileageAtEnd)
				{
					ValidationResultType valResultType = ValidationResultType.Error;
					if (isInProgressDriversLog)
					{
						valResultType = user.Configuration.DriverLogCheckMode == DriverLogCheckMode.Warning ? ValidationResultType.Warning : ValidationResultType.Error;
					}

					DriversLogValidationResult validation = new DriversLogValidationResult(valResultType, DriversLogValidationFailure.MileageAtEndIsLessAsMileageAtStart);
					result.AddFailedValidation(validation);
				}
			}
		}

		/// <summary>
		/// Skipped entirely when no car is set.
		/// </summary>
		private void CheckDateAndMileageAtStartAsLastDriversLog(NewDriversLog driversLog, DriversLogValidation result)
		{
			if (driversLog.Car != null)
			{
				using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(DateAndMileageAtStartAsLastDriversLogStatement, true,
					new DbIntParameter("userId", driversLog.User.UserInternalId), new DbIntParameter("carId", driversLog.Car.CarInternalId)))
				{
					int? currentMileage = row.GetIntValue("CurrentMileage");		// If is null - Car.CurrentMileage is null
					int? initialMileage = row.GetIntValue("InitialMileage");
					int? lastMileage = currentMileage ?? initialMileage;
					// If either value is null, the comparison is false and nothing is reported.
					// For example, a stored mileage of 12500 and a start mileage of 12400 fail.
					if (lastMileage > driversLog.MileageAtStart)
					{
						DriversLogValidationResult valResult = new DriversLogValidationResult(driversLog.User.Configuration.DriverLogCheckMode == DriverLogCheckMode.Warning ? ValidationResultType.Warning : ValidationResultType.Error,
							 DriversLogValidationFailure.MileageAtStartIsLessAsLastDriversLogMileageAtEnd);
						result.AddFailedValidation(valResult);
					}

					// A car with no finished log yields the date of default(DateTime). The
					// comparison is strict, so a log on the same day as the latest one passes.
					DateTime lastDate = row.GetDateTimeValue("LastDate").GetValueOrDefault().Date;
					if (lastDate > driversLog.Date)
					{
						DriversLogValidationResult validation = new DriversLogValidationResult(ValidationResultType.Error, DriversLogValidationFailure.DateIsLessAsLastDriversLogDate);
						result.AddFailedValidation(validation);
					}
				}
			}
		}

		/// <summary>
		/// Uses the cached expenses when present and otherwise loads the log's stored expenses. Any
		/// expense whose Result is false makes the outcome Error and ends the loop. Failures that
		/// only have Result true give Warning, so the list [warning, error] gives Error and
		/// [warning] gives Warning. At most one entry is added.
		/// </summary>
		private void CheckOneOrMoreExpenseValidationsFailed(DriversLog driversLog, ExpenseCollection cacheExpenses, User user, DriversLogValidation result)
		{
			ValidationResultType? validationResultType = null;
			List<Expense> expenses;
			if (cacheExpenses.CacheExpenses != null)
			{
				expenses = cacheExpenses.CacheExpenses;
			}
			else
			{
				ExpenseCollection expensesCollection = new ExpenseCollection(driversLog, user);
				expensesCollection.LoadItems();
				expenses = expensesCollection.ToList();
			}

			foreach (Expense expense in expenses)
			{
				ExpenseValidation expenseValidation = expense.Validate();
				if (expenseValidation.FailedValidations.Any())
				{
					if (expenseValidation.Result == false)
					{
						validationResultType = ValidationResultType.Error;
						break;
					}
					else
					{
						validationResultType = ValidationResultType.Warning;
					}
				}
			}

			if (validationResultType.HasValue)
			{
				DriversLogValidationResult validation = new DriversLogValidationResult(validationResultType.Value, DriversLogValidationFailure.OneOrMoreExpenseValidationsFailed);
				result.AddFailedValidation(validation);
			}
		}
		#endregion
	}
}
