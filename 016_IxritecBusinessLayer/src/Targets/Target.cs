/*
 * Loads one target achievement row, joined with its definition, and derives progress figures from
 * it. The constructor fills scalar fields from a single query and then wires lazy loaders:
 * territory and group come from ids in that row, sub-targets are built from this target, and the
 * user is the territory's primary user. The Get methods combine loaded values with the current
 * date and return null when an input is missing or a divisor would be zero.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Targets
{
	public class Target
	{
		public int TargetInternalId { get; internal set; }

		public decimal TargetValue { get; internal set; }

		public int? Weight { get; internal set; }

		public decimal Achievement { get; internal set; }

		public decimal? Prediction { get; internal set; }

		public decimal? DailyNeed { get; internal set; }

		public DateTime LastRecalc { get; internal set; }

		public DateTime? TargetFrom { get; internal set; }

		public DateTime? TargetTill { get; internal set; }

		public int TargetDefinitionId { get; internal set; }

		public string Subject { get; internal set; }

		public string TargetUnitDescription { get; internal set; }

		/// <summary>
		/// Shared by all targets; it is built on first access and then reused.
		/// </summary>
		public static CodelistItemCollection AvailableTargetGroups => _targetGroupCollection.Value;

		public CodelistItem TargetGroup => _targetGroup.Value;

		public TargetCollection SubTargets => _subTargets.Value;

		public Territory Territory => _territory.Value;

		internal User User => _user.Value;

		internal Target(int targetInternalId)
		{
			// Reads one row by TAA_ID. A missing row throws RecordNotFoundException, so no
			// half-filled target is created.
			using (var targetRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TargetStatement, true,
				new DbIntParameter("taa_id", targetInternalId)))
			{
				if (targetRow == null)
				{
					throw new RecordNotFoundException();
				}

				FillFieldsFromDataReader(targetRow);
			}

			// Set after the row is read, because sub-targets need TargetDefinitionId and, through
			// Territory, the territory id.
			_subTargets = new Lazy<TargetCollection>(() => new TargetCollection(this));

			// Reads Territory lazily, so the territory is created on the first use of User.
			_user = new Lazy<User>(() => Territory?.PrimaryUser);
		}

		/// <summary>
		/// Achievement as a percent of TargetValue; for example, 30 of 120 gives 25. Returns null
		/// when the target is zero.
		/// </summary>
		public decimal? GetActualAchievemntPercentRatio()
		{
			decimal? priceInCurrency = null;

			if (!TargetValue.Equals(decimal.Zero))
			{
				priceInCurrency = Achievement / TargetValue * 100;
			}

			return priceInCurrency;
		}

		/// <summary>
		/// Share of the period that has elapsed, counting both the start day and today. For a
		/// period from day 1 to day 10 with today day 4, elapsed is 4 and total is 9 + 1 = 10,
		/// giving 40. After the end, elapsed is capped at total, giving 100.
		/// </summary>
		public decimal? GetOptimalAchievementPercentRatio()
		{
			decimal? priceInCurrency = null;

			if (TargetFrom.HasValue && TargetTill.HasValue)
			{
				var differenceActual= CurrentDateTime.Instance.Get().Date.AddDays(1).Subtract(TargetFrom.Value.Date);
				var differenceOptimal = TargetTill.Value.Date.Subtract(TargetFrom.Value.Date);

				decimal totalTargetTillDays = differenceOptimal.Days;
				totalTargetTillDays += 1;
				
				var targetTillDaysLeft = (decimal)differenceActual.Days;
				if (targetTillDaysLeft > totalTargetTillDays) targetTillDaysLeft = totalTargetTillDays;

				priceInCurrency = targetTillDaysLeft / totalTargetTillDays * 100;
			}

			return priceInCurrency;
		}

		/// <summary>
		/// Average achievement per elapsed day, counting today: from day 1 to today day 4 is 4
		/// days, so 200 gives 50. Returns null without a start date or when the day count is zero.
		/// </summary>
		public decimal? GetActualDailyAchievemts()
		{
			decimal? priceInCurrency = null;

			if (TargetFrom.HasValue)
			{
				var differenceActual = CurrentDateTime.Instance.Get().Date.AddDays(1).Subtract(TargetFrom.Value.Date);

				var totalTargetTillDays = (decimal)differenceActual.Days;

				if (!totalTargetTillDays.Equals(decimal.Zero))
				{
					priceInCurrency = Achievement/totalTargetTillDays;
				}
			}

			return priceInCurrency;
		}

		/// <summary>
		/// Whole calendar days since LastRecalc, ignoring time of day; a future LastRecalc counts
		/// as 0.
		/// </summary>
		public int GetDaysFromLastUpdate()
		{
			var daysSinceLastRecalc = 0;

			var daysFromLastRecalc = CurrentDateTime.Instance.Get().Date.Subtract(LastRecalc.Date);

			if (daysFromLastRecalc.Days > 0)
			{
				daysSinceLastRecalc = daysFromLastRecalc.Days;
			}

			return daysSinceLastRecalc;
		}

		/// <summary>
		/// Days remaining, including today. An end on day 10 with today day 8 gives 3, ending today
		/// gives 1, and past the end gives 0. Returns null without an end date.
		/// </summary>
		public int? GetDaysLeft()
		{
			int? daysLeft = null;

			if (TargetTill.HasValue)
			{
				var differenceActual = TargetTill.Value.Date.Subtract(CurrentDateTime.Instance.Get().Date);

				if (differenceActual.Days < 0)
				{
					daysLeft = 0;
				}
				else
				{
					daysLeft = differenceActual.Days + 1;
				}
			}

			return daysLeft;
		}

		/// <summary>
		/// Prediction as a percent of TargetValue; for example, 90 of 120 gives 75. Returns null
		/// when the target is zero or there is no prediction.
		/// </summary>
		public decimal? GetEstimation()
		{
			const int hundredPercent = 100;

			decimal? result = null;

			if (!TargetValue.Equals(decimal.Zero))
			{
				if (Prediction != null)
				{
					result = (Prediction / TargetValue) * hundredPercent;
				}
			}
			
			return result;
		}

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			// Missing numbers become 0 and a missing LastRecalc becomes DateTime(0). Weight,
			// Prediction, DailyNeed and the period dates stay null.
			TargetInternalId = dataReaderRow.GetIntValue("TargetInternalId") ?? 0;
			TargetValue = dataReaderRow.GetDecimalValue("TargetValue") ?? 0;
			Weight = dataReaderRow.GetIntValue("Weight");
			Achievement = dataReaderRow.GetDecimalValue("Achievement") ?? 0;
			Prediction = dataReaderRow.GetDecimalValue("Prediction");
			DailyNeed = dataReaderRow.GetDecimalValue("DailyNeed");
			LastRecalc = dataReaderRow.GetDateTimeValue("LastRecalc") ?? new DateTime(0);
			TargetFrom = dataReaderRow.GetDateTimeValue("TargetFrom");
			TargetTill = dataReaderRow.GetDateTimeValue("TargetTill");
			TargetDefinitionId = dataReaderRow.GetIntValue("TargetDefinitionId") ?? 0;
			Subject = dataReaderRow.GetStringValue("Subject", true);
			TargetUnitDescription = dataReaderRow.GetStringValue("TargetUnitDescription", true);

			var territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId") ?? 0;

			// Only the id is captured here; the Territory is constructed on first access.
			_territory = new Lazy<Territory>(() => new Territory(territoryInternalId));

			var groupId = dataReaderRow.GetIntValue("GroupId");

			// A target without a group gets a null TargetGroup instead of a codelist lookup.
			_targetGroup = new Lazy<CodelistItem>(() => (groupId == null) ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.TargetGroup, groupId.Value));
		}


		/// <summary>
		/// Period dates fall back from the achievement to its definition through coalesce, so an
		/// achievement-level date wins when it is present.
		/// </summary>
		private const string TargetStatement = @"
         select TargetAchievement.TAA_ID as TargetInternalId,
                TargetAchievement.TAA_TARGET as TargetValue,
                TargetAchievement.TAA_WEIGHT as Weight,
                TargetAchievement.TAA_ACHIEVEMENT as Achievement,
                TargetAchievement.TAA_PREDICTION as Prediction,
                TargetAchievement.TAA_DAILYNEED as DailyNeed,
                TargetAchievement.TAA_LASTRECALC as LastRecalc,
                TargetAchievement.TER_ID as TerritoryInternalId,
                TargetDef.TAD_ID as TargetDefinitionId,
                TargetDef.TAD_SUBJECT as Subject,
                TargetDef.TAD_TargetUnitDescription as TargetUnitDescription,
                TargetDef.TAD_Group as GroupId,
                coalesce(TargetAchievement.TAA_From, TargetDef.TAD_From) as TargetFrom,
                coalesce(TargetAchievement.TAA_Till, TargetDef.TAD_Till) as TargetTill        
         from TargetAchievement
              join TargetDef
                on TargetDef.TAD_ID = TargetAchievement.TAD_ID
         where TargetAchievement.TAA_ID = @taa_id";

		private static readonly Lazy<CodelistItemCollection> _targetGroupCollection =
			new Lazy<CodelistItemCollection>(() =>
				new CodelistItemCollection(CodelistItemId.TargetGroup));

		private Lazy<Territory> _territory;

		private Lazy<CodelistItem> _targetGroup;

		private readonly Lazy<TargetCollection> _subTargets;

		private readonly Lazy<User> _user;
	}
}
