/*
 * Turns a monitoring definition row into the matching MonitoringQuestion subclass, choosing the
 * class from a static column type, a question data type or an action column type. Every object it
 * creates gets the monitoring id fixed at construction plus the row id given to the call. Each
 * creating method stamps a MonitoringQuestionType (HistoricalAnswerInfo, ProductInfo, Question or
 * Action) on a non-null result before returning it. Static columns backed by general info
 * attributes are the one path here that reads the database: CreateStaticColumn hands them to
 * CreateGenInfoStaticColumn, which looks up the attribute and its format and picks a date, number,
 * logical, choice or text column from the format's prefix. Inputs with no matching case give null
 * rather than an exception, so callers must check the result.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Monitorings.StaticColumns;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
	internal class MonitoringQuestionFactory
	{
		#region Fields

		private const string GetGenInfoQuestionTypeStatement = @"
         select GenInfoT.GIT_ID as GiInternalId,
                GenInfoT.GIT_Ans as Format
           from MonitoringDefRow
             join GenInfoT
               on GenInfoT.GIT_Typ = MonitoringDefRow.MTDR_InitParam
              and GenInfoT.GIT_RefTab = @refTab
          where MonitoringDefRow.MTD_ID = @monitoringId 
            and MonitoringDefRow.MTDR_ID = @questionId
          order by GenInfoT.GIT_Group asc, GenInfoT.GIT_Desc asc limit 1";

		/// <summary>
		/// The monitoring every created question belongs to. It is set once in the constructor and
		/// passed as the first argument to each question constructor, so one factory instance
		/// serves one monitoring only.
		/// </summary>
		private readonly int _monitoringId;

		#endregion

		#region Constructor

		/// <summary>
		/// The id is stored as given, without checks, and used by every later call.
		/// </summary>
		internal MonitoringQuestionFactory(int monitoringId)
		{
			_monitoringId = monitoringId;
		}

		#endregion

		#region Internal methods
		
		/// <summary>
		/// Builds a read-only column for a definition row. When initType is HistoricalAnswer, the
		/// class is picked from superIdAnsType, the data type of the answer whose history is shown;
		/// otherwise initType alone decides and superIdAnsType is ignored. parentQuestionFlags is
		/// only read for logical-style historical columns. A combination with no case returns null,
		/// and no Type is set.
		/// </summary>
		internal MonitoringQuestion CreateStaticColumn(int monitoringRowId, MonitoringStaticColumnType initType, int? superIdAnsType, Flags parentQuestionFlags)
		{
			// Stays null unless a case below assigns it; both branches end by returning this
			// variable.
			MonitoringQuestion result = null;

			if (initType.Equals(MonitoringStaticColumnType.HistoricalAnswer))
			{
				// A null superIdAnsType is taken as 0 before the cast. Several specialised types
				// reuse a basic historical class: Facings shows as Integer, LinearSpace and Price
				// as Decimal, and OutOfStock, Distribution and ShelfLevelCompliance as Logical.
				// Image has no case here, so a historical column for an image question comes back
				// null.
				switch ((MonitoringQuestionDataType)superIdAnsType.GetValueOrDefault(0))
				{
					case MonitoringQuestionDataType.Date:
						result = new DateHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.Decimal:
						result = new DecimalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.Integer:
						result = new IntegerHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.Logical:
						// The logical historical column is told whether the parent question
						// carries PositiveValueFlag. The same check is repeated for every type
						// mapped to this class below.
						result = new LogicalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId, parentQuestionFlags.IsSet(MonitoringQuestion.PositiveValueFlag));
						break;
					case MonitoringQuestionDataType.OneFromMany:
						result = new OneFromManyHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.Text:
						result = new TextHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.Facings:
						result = new IntegerHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.OutOfStock:
						result = new LogicalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId, parentQuestionFlags.IsSet(MonitoringQuestion.PositiveValueFlag));
						break;
					case MonitoringQuestionDataType.Distribution:
						result = new LogicalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId, parentQuestionFlags.IsSet(MonitoringQuestion.PositiveValueFlag));
						break;
					case MonitoringQuestionDataType.LinearSpace:
						result = new DecimalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
					case MonitoringQuestionDataType.ShelfLevelCompliance:
						result = new LogicalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId, parentQuestionFlags.IsSet(MonitoringQuestion.PositiveValueFlag));
						break;
					case MonitoringQuestionDataType.Price:
						result = new DecimalHistoricalAnswerMonitoringQuestion(_monitoringId, monitoringRowId);
						break;
				}

				// Skipped when no case matched, so a null result is returned untouched instead of
				// failing on the assignment.
				if (result != null)
				{
					result.Type = MonitoringQuestionType.HistoricalAnswerInfo;
				}
			}
			else
			{
				// Each remaining static column type maps one to one onto its own class.
				// HistoricalAnswer never reaches this switch because the branch above takes it.
				switch (initType)
				{
					case MonitoringStaticColumnType.Constant:
						result = new ConstantStaticColumn(_monitoringId, monitoringRowId);
						break;

					case MonitoringStaticColumnType.ProductId:
						result = new ProductIdStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductName:
						result = new ProductNameStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.PLU:
						result = new PluStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductUnitMinimal:
						result = new ProductUnitMinimalStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductUnitDefault:
						result = new ProductUnitDefaultStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductTReserved:
						result = new ProductTReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductTReserved2:
						result = new ProductTReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist1:
						result = new ProductCodelist1StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist2:
						result = new ProductCodelist2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist3:
						result = new ProductCodelist3StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist4:
						result = new ProductCodelist4StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist5:
						result = new ProductCodelist5StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist6:
						result = new ProductCodelist6StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist7:
						result = new ProductCodelist7StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist8:
						result = new ProductCodelist8StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist9:
						result = new ProductCodelist9StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist10:
						result = new ProductCodelist10StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist11:
						result = new ProductCodelist11StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCodelist12:
						result = new ProductCodelist12StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductCode:
						result = new ProductCodeStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingTReserved:
						result = new ListingTReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingTReserved2:
						result = new ListingTReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignTReserved:
						result = new CampaignTReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignTReserved2:
						result = new CampaignTReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.Validation:
						result = new ValidationStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductSeqno:
						result = new ProductSeqnoStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductLReserved:
						result = new ProductLReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductLReserved2:
						result = new ProductLReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingSeqno:
						result = new ListingSeqnoStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingLReserved:
						result = new ListingLReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingLReserved2:
						result = new ListingLReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignLReserved:
						result = new CampaignLReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignLReserved2:
						result = new CampaignLReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductPrice:
						result = new ProductPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductRPrice:
						result = new ProductRPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductNReserved:
						result = new ProductNReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductNReserved2:
						result = new ProductNReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductUnitWidthOfUnitDefault:
						result = new ProductUnitWidthOfUnitDefaultStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductUnitHeightOfUnitDefault:
						result = new ProductUnitHeightOfUnitDefaultStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductUnitDepthOfUnitDefault:
						result = new ProductUnitDepthOfUnitDefaultStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingMaxRPrice:
						result = new ListingMaxRPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingMinRPrice:
						result = new ListingMinRPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingRPrice:
						result = new ListingRPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingNReserved:
						result = new ListingNReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingNReserved2:
						result = new ListingNReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignRPrice:
						result = new CampaignRPriceStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignNReserved:
						result = new CampaignNReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.CampaignNReserved2:
						result = new CampaignNReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductOutOfStock:
						result = new ProductOutOfStockStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingMustList:	
						result = new ListingMustListStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingValidFrom:
						result = new ListingValidFromStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ListingValidTill:
						result = new ListingValidTillStaticColumn(_monitoringId, monitoringRowId);
						break;
					// Both general info kinds share one builder. It reads the database and uses
					// initType to choose between the product and the customer-product attribute
					// table. Unlike the other cases, the result may be an EmptyTextStaticColumn or
					// null, depending on what the lookup finds.
					case MonitoringStaticColumnType.ProductGenInfo:
					case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
						result = CreateGenInfoStaticColumn(_monitoringId, monitoringRowId, initType);
						break;
					case MonitoringStaticColumnType.ProductDefaultUnitBarcode:
						result = new ProductDefaultUnitBarcodeStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.ProductMinimalUnitBarcode:
						result = new ProductMinimalUnitBarcodeStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRank:
						result = new AssortmentRankStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentStatus:
						result = new AssortmentStatusStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentNextStatus:
						result = new AssortmentNextStatusStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentNextStatusDate:
						result = new AssortmentNextStatusDateStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowTReserved:
						result = new AssortmentRankingRowTReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowLReserved:
						result = new AssortmentRankingRowLReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowNReserved:
						result = new AssortmentRankingRowNReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowTReserved2:
						result = new AssortmentRankingRowTReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowLReserved2:
						result = new AssortmentRankingRowLReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowNReserved2:
						result = new AssortmentRankingRowNReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist1:
						result = new AssortmentRankingRowCodelist1StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist2:
						result = new AssortmentRankingRowCodelist2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist3:
						result = new AssortmentRankingRowCodelist3StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist4:
						result = new AssortmentRankingRowCodelist4StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist5:
						result = new AssortmentRankingRowCodelist5StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRankingRowCodelist6:
						result = new AssortmentRankingRowCodelist6StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowTReserved:
						result = new AssortmentRowTReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowLReserved:
						result = new AssortmentRowLReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowNReserved:
						result = new AssortmentRowNReservedStaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowTReserved2:
						result = new AssortmentRowTReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowLReserved2:
						result = new AssortmentRowLReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowNReserved2:
						result = new AssortmentRowNReserved2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist1:
						result = new AssortmentRowCodelist1StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist2:
						result = new AssortmentRowCodelist2StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist3:
						result = new AssortmentRowCodelist3StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist4:
						result = new AssortmentRowCodelist4StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist5:
						result = new AssortmentRowCodelist5StaticColumn(_monitoringId, monitoringRowId);
						break;
					case MonitoringStaticColumnType.AssortmentRowCodelist6:
						result = new AssortmentRowCodelist6StaticColumn(_monitoringId, monitoringRowId);
						break;
				}

				// ProductInfo is set on every non-null result of this branch, including the empty
				// text fallback from the general info lookup.
				if (result != null)
				{
					result.Type = MonitoringQuestionType.ProductInfo;
				}
			}

			return result;
		}

		/// <summary>
		/// Builds an answerable question for a definition row from its answer data type. Unlike the
		/// historical branch, Image is supported here. Each specialised type (LinearSpace, Facings,
		/// OutOfStock, Distribution, ShelfLevelCompliance, Price) gets its own class instead of
		/// reusing a basic one. Any other value returns null without a Type.
		/// </summary>
		internal MonitoringQuestion CreateQuestion(int monitoringRowId, MonitoringQuestionDataType ansType)
		{
			MonitoringQuestion result = null;

			switch (ansType)
			{
				case MonitoringQuestionDataType.Date:
					result = new DateMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Decimal:
					result = new DecimalMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Integer:
					result = new IntegerMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Logical:
					result = new LogicalMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Image:
					result = new ImageMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.OneFromMany:
					result = new OneFromManyMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Text:
					result = new TextMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.LinearSpace:
					result = new LinearSpaceMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Facings:
					result = new FacingsMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.OutOfStock:
					result = new OutOfStockMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Distribution:
					result = new DistributionMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.ShelfLevelCompliance:
					result = new ShelfLevelComplianceMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
				case MonitoringQuestionDataType.Price:
					result = new PriceMonitoringQuestion(_monitoringId, monitoringRowId);
					break;
			}

			// Only a created question is stamped as Question; null passes through unchanged.
			if (result != null)
			{
				result.Type = MonitoringQuestionType.Question;
			}

			return result;
		}

		/// <summary>
		/// Always returns a new ActionColumn stamped as Action. initType is passed to its
		/// constructor rather than switched on here, so every ActionColumnType value gives a
		/// non-null result.
		/// </summary>
		internal MonitoringQuestion CreateActionColumn(int monitoringRowId, ActionColumnType initType)
		{
			ActionColumn actionColumn = new ActionColumn(_monitoringId, monitoringRowId, initType);
			actionColumn.Type = MonitoringQuestionType.Action;

			return actionColumn;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Resolves a general info static column by querying the attribute the definition row
		/// refers to. monitoringId is used only for the query, while the constructors use
		/// _monitoringId; the one caller passes _monitoringId, so both are the same. If no row is
		/// found or the attribute id is null, an EmptyTextStaticColumn is returned. A known format
		/// prefix gives the matching typed column, and an unknown prefix leaves null.
		/// </summary>
		private MonitoringQuestion CreateGenInfoStaticColumn(int monitoringId, int questionId, MonitoringStaticColumnType intType)
		{
			// Taken from the ambient DatabaseContext on each call, so a current context must exist
			// whenever a general info column is created.
			var database = DatabaseContext.Current.Database;
			MonitoringQuestion result = null;

            // The customer-product kind reads attributes registered under the ProductAtCustomer reference
            // table; every other kind reads the product table.
            var genInfoReference = (intType.Equals(MonitoringStaticColumnType.ProductAtCustomerGenInfo)) ? GenInfoReference.ProductAtCustomer : GenInfoReference.Product;
            const string sqlParamname = "refTab"; // parameter 'refTab' is the same as in the sql statement above
            // call sql script with 'using' to force proper reading reader resource closing
            using (DbDataReaderRow dbDataReaderRow = database.ExecuteQueryTopOne(GetGenInfoQuestionTypeStatement, true, new DbIntParameter(sqlParamname, (int)genInfoReference), new DbIntParameter("monitoringId", monitoringId), new DbIntParameter("questionId", questionId)))
			{
				// A null row means the query matched nothing. This happens, for example, when the
				// row's init parameter names an attribute type that is absent from that reference
				// table.
				if (dbDataReaderRow != null)
				{
					// GiInternalId comes from the attribute table. A null value falls through to
					// the empty text column, just like a missing row.
					int? giInternalId = dbDataReaderRow.GetIntValue("GiInternalId");

					if (giInternalId != null)
					{
						// For every format below, decides between the ProductAtCustomer class and
						// the Product class of the same kind.
						var isCustX = intType.Equals(MonitoringStaticColumnType.ProductAtCustomerGenInfo);

						// The whole format string is kept, because the decimal columns below are
						// given more than its prefix.
						var format = dbDataReaderRow.GetStringValue("Format", true);

						// The kind is the text before the first colon; for example, a format
						// starting "NUM:" selects "NUM". The format must contain a colon: with
						// none, IndexOf returns -1 and Substring throws
						// ArgumentOutOfRangeException, and a null format throws before that. A
						// prefix with no case leaves result null.
						switch (format.Substring(0, format.IndexOf(':')))
						{
							case "DAT":
								if (isCustX)
								{
									result = new ProductAtCustomerGenInfoDateStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								else
								{
									result = new ProductGenInfoDateStaticColumn(_monitoringId, questionId, giInternalId.Value);

								}
								break;
							case "NUM":
								if (isCustX)
								{
									ProductAtCustomerGenInfoDecimalStaticColumn cgiDecimal = new ProductAtCustomerGenInfoDecimalStaticColumn(_monitoringId, questionId, giInternalId.Value);
									// Numeric attributes get the full format string and the value
									// 2 through SetAnswerFormat before being returned; the other
									// kinds are constructed without this step.
									cgiDecimal.SetAnswerFormat(format, 2);
									result = cgiDecimal;
								}
								else
								{
									ProductGenInfoDecimalStaticColumn genInfoDecimal = new ProductGenInfoDecimalStaticColumn(_monitoringId, questionId, giInternalId.Value);
									genInfoDecimal.SetAnswerFormat(format, 2);
									result = genInfoDecimal;
								}
								break;
							case "LOG":
								if (isCustX)
								{
									result = new ProductAtCustomerGenInfoLogicalStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								else
								{
									result = new ProductGenInfoLogicalStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								break;
							// Both prefixes select the same one-from-many column, so this factory
							// treats the two formats alike.
							case "CMB":
							case "RDB":
								if (isCustX)
								{
									result = new ProductAtCustomerGenInfoOneFromManyStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								else
								{
									result = new ProductGenInfoOneFromManyStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								break;
							case "TXT":
								if (isCustX)
								{
									result = new ProductAtCustomerGenInfoTextStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								else
								{
									result = new ProductGenInfoTextStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								break;
							// CBX is the only prefix mapped to a many-from-many column.
							case "CBX":
								if (isCustX)
								{
									result = new ProductAtCustomerGenInfoManyFromManyStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								else
								{
									result = new ProductGenInfoManyFromManyStaticColumn(_monitoringId, questionId, giInternalId.Value);
								}
								break;
						}
					}
					else
					{
						// An attribute row without an id still yields a column, an empty text one,
						// so the caller gets a placeholder rather than null.
						result = new EmptyTextStaticColumn(_monitoringId, questionId);
					}
				}
				else
				{
					// The same placeholder is returned when no attribute matched the row.
					result = new EmptyTextStaticColumn(_monitoringId, questionId);
				}
			}

			// The reader is disposed by the using block before this return. The result can be null
			// here only when the format prefix is unknown.
			return result;
		}
	}

	#endregion
}
