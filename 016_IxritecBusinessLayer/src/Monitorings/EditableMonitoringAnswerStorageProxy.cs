/*
 * Keeps an answer that is being edited in step with the database. Edits go first to temporary
 * storage, keyed by the answer's temporary id. Save then writes the MonitoringAns header row,
 * rewrites the import log rows and copies the temporary rows under the permanent answer id, all
 * inside one ExecuteWithinTransaction block. The class also looks up the last stored answer for a
 * question and product, and passes validation queries on to a MonitoringValidationRepository that
 * is built around this proxy.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
	/// <summary>
	/// Adds header persistence, import logs, last-answer lookup and validation to the historical
	/// proxy, working on the MonitoringAnswer object it is given.
	/// </summary>
	internal class EditableMonitoringAnswerStorageProxy : HistoricalMonitoringAnswerStorageProxy
	{
		/// <summary>
		/// The CON_ID and MTA_Flags columns are fixed at null and 0 here, and every other value
		/// comes in as a parameter from InsertAnswerHeader.
		/// </summary>
		private const string InsertAnswerHeaderStatement = @"
         insert into MonitoringAns(
         MTA_ID, 
         MTD_ID, 
         MTA_DateTime,
         MTA_AnsweredByUser, 
         CUS_ID, 
         USR_ID, 
         APP_ID, 
         CON_ID, 
         MTA_Flags,
         AD_ID)
         values (
         @mtaId,
         @mtdId,
         @mtdDateTime,
         @answeredByUser,
         @cusId,
         @usrId,
         @appId,
         null,
         0,
         @activeDeploymentId)";

		/// <summary>
		/// Only the timestamp and the answered-by-user flag change on a re-save. The monitoring,
		/// customer, user, activity and deployment ids set at insert are left as they were.
		/// </summary>
		private const string UpdateAnswerHeadertatement = @"
         update MonitoringAns
            set MTA_DateTime = @mtdDateTime,
                MTA_AnsweredByUser = @answeredByUser
         where MTA_ID = @mtaId";

		/// <summary>
		/// Finds the newest answer stored for this exact user, customer, product and question. The
		/// join keeps only rows whose MTDR_ID still exists under the same MTD_ID in
		/// MonitoringDefRow. The older answer slots are never read here.
		/// </summary>
		private const string MonitoringLastAnswerFollowUserStatement = @"
         select MonitoringLastAnswer.MLA_LastAnswer 
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.USR_ID = @userId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId limit 1";

		/// <summary>
		/// A row holds up to three dated answer slots, and each union branch turns one non-null
		/// slot into a row. Ordering by date descending with limit 1 picks the most recent slot.
		/// For example, if the last, 2nd-last and 3rd-last dates are day 5, day 9 and day 7, the
		/// 2nd-last answer is returned. Unlike the user query, any user's answer for the customer
		/// counts.
		/// </summary>
		private const string MonitoringLastAnswerFollowCustomerStatement = @"
         select MonitoringLastAnswer.MLA_LastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_LastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_LastAnswerDate is not null
          union all
         select MonitoringLastAnswer.MLA_2ndLastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_2ndLastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_2ndLastAnswerDate is not null
          union all
         select MonitoringLastAnswer.MLA_3rdLastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_3rdLastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_3rdLastAnswerDate is not null
       order by LastAnswerDate DESC
          limit 1";

		/// <summary>
		/// Receives one row per MonitoringAnswerImportLog object, with the log's own Guid id as
		/// MTAIL_ID.
		/// </summary>
		private const string InsertMonitoringAnsImportLogStatement = @"
         insert into MonitoringAnsImportLog(
            MTA_ID,
            MTAIL_ID,
            MTAIL_ImportedAt,
            MTAIL_Photo_StorageFileName,
            MTAIL_Result_StorageFileName)
         values(
            @answerId,
            @logId,
            @importedAt,
            @fileName,
            @resultFileName)";

		/// <summary>
		/// Removes every import log of an answer. Save calls this before it inserts the in-memory
		/// logs again.
		/// </summary>
		private const string DeleteImportLogsStatement = @"
         delete from MonitoringAnsImportLog
          where MonitoringAnsImportLog.MTA_ID = @mtaId";

		/// <summary>
		/// Built in the constructor with this proxy passed in, so the validation queries run
		/// against this answer.
		/// </summary>
		private readonly MonitoringValidationRepository _monitoringValidationRepository;
		private bool _isInitialized;

		internal EditableMonitoringAnswerStorageProxy(IMonitoringAnswerInternal monitoringAnswer, MonitoringDefaultHierarchyType monitoringDefaultHierarchyType)
			: base(monitoringAnswer, monitoringDefaultHierarchyType)
		{
			_monitoringValidationRepository = new MonitoringValidationRepository(this);
		}

		internal void Init()
		{
			_isInitialized = true;
		}

		/// <summary>
		/// Set allowedReload to false to keep the current automatic answers. When it is true,
		/// ReloadAutomaticAnswers runs first, so the rows copied at the end of this method include
		/// the reloaded values.
		/// </summary>
		internal void Save(Device device, bool allowedReload)
		{
			DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
				{
					if (allowedReload)
					{
						ReloadAutomaticAnswers();
					}

					// One timestamp is taken and used for both the in-memory answer and the header
					// row, so the two hold the same value.
					DateTime answeredDate = CurrentDateTime.Instance.Get();
					MonitoringAnswer.AnsweredDate = answeredDate;

					// The first save of an answer creates an id from the device's generator and
					// inserts the header. Any later save only updates the date.
					// MarkForDigitalMerchandising may already have created the header, and in that
					// case this takes the update branch.
					if (!MonitoringAnswer.MonitoringAnswerInternalId.HasValue)
					{
						DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(device);
						MonitoringAnswer.MonitoringAnswerInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.MonitoringAnswer);
						InsertAnswerHeader(MonitoringAnswer.MonitoringAnswerInternalId.Value, device.User.UserInternalId, answeredDate);
					}
					else
					{
						UpdateAnswerHeader(MonitoringAnswer.MonitoringAnswerInternalId.Value, answeredDate);
					}

					// Import logs are rewritten only when the collection is loaded. If it is not
					// loaded, the stored logs are left as they are.
					if (((EditableMonitoringAnswer)MonitoringAnswer).ImportLogs.IsLoaded)
					{
						// The logs are copied to an array before the delete, so the rows written
						// back come from the in-memory state. For example, three loaded logs give
						// three deleted rows and then three fresh inserts.
						MonitoringAnswerImportLog[] logsToRestore = ((EditableMonitoringAnswer)MonitoringAnswer).ImportLogs.ToArray();
						DeleteAnswerImportLogs(MonitoringAnswer.MonitoringAnswerInternalId.Value);
						foreach (MonitoringAnswerImportLog log in logsToRestore)
						{
							SaveAnswerImportLog(MonitoringAnswer.MonitoringAnswerInternalId.Value, log);
						}

						((EditableMonitoringAnswer)MonitoringAnswer).ImportLogs.RefreshCollection();
					}

					// Needs the permanent id set above, which is why the header step must come
					// before this copy of the temporary answer rows.
					MonitoringAnswerTemporaryStorage.SaveAnswerRows(MonitoringAnswer.MonitoringAnswerInternalId.Value, MonitoringAnswer.TemporaryAnswerInternalId);

					MonitoringAnswerTemporaryStorage.SaveMonitoringExtendedProductList(MonitoringAnswer.MonitoringId, MonitoringAnswer.Customer.CustomerInternalId, MonitoringAnswer.MonitoringAnswerInternalId.Value, MonitoringAnswer.TemporaryAnswerInternalId);
					MonitoringAnswerTemporaryStorage.SaveMonitoringRestrictedProduct(MonitoringAnswer.MonitoringId, MonitoringAnswer.Customer.CustomerInternalId, MonitoringAnswer.MonitoringAnswerInternalId.Value, MonitoringAnswer.TemporaryAnswerInternalId);

					// Assortment history is written only when the answer has a banner and the
					// configured assortment mode is one of the three hierarchy modes. Every other
					// mode skips it.
					if (((EditableMonitoringAnswer)MonitoringAnswer).AssortmentBanner != null)
					{
						if (Configuration.AssortmentMode == AssortmentMode.ProductHierarchy || Configuration.AssortmentMode == AssortmentMode.BrandHierarchy || Configuration.AssortmentMode == AssortmentMode.AssortmentProductHierarchy)
						{
							var assormentRepository = new Ixritec.BusinessLayer.Customers.Assortment.AssortmentRepository();
							assormentRepository.CreateAssortmentHistoryFe((EditableMonitoringAnswer)MonitoringAnswer);
						}
					}

				});
		}

		/// <summary>
		/// Makes sure a header row and permanent id exist without copying any answer rows. If an id
		/// already exists, nothing is written and AnsweredDate keeps its earlier value.
		/// </summary>
		internal void MarkForDigitalMerchandising(Device device)
		{
			DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
				{
					if (!MonitoringAnswer.MonitoringAnswerInternalId.HasValue)
					{
						DateTime answeredDate = CurrentDateTime.Instance.Get();
						MonitoringAnswer.AnsweredDate = answeredDate;
						DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(device);
						MonitoringAnswer.MonitoringAnswerInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.MonitoringAnswer);
						InsertAnswerHeader(MonitoringAnswer.MonitoringAnswerInternalId.Value, device.User.UserInternalId, answeredDate);
					}
				});
		}

		/// <summary>
		/// Does nothing for an answer that has no permanent id yet. Otherwise it passes false to
		/// UpdateDigitallyProcessed. This call is not wrapped in a transaction here.
		/// </summary>
		internal void MarkDigitalMerchandisingDataCollected()
		{
			if (MonitoringAnswer.MonitoringAnswerInternalId.HasValue)
			{
				UpdateDigitallyProcessed(MonitoringAnswer.MonitoringAnswerInternalId.Value, false);
			}
		}

		#region Temporary Answer

		/// <summary>
		/// Each edit method below writes to temporary storage under the temporary answer id. The
		/// edits reach the permanent tables only when Save copies the rows.
		/// </summary>
		internal void UpdateAnswer(int productId, int questionInternalId, string answerString, bool isUploaded, DateTime? lastPhotoModification)
		{
			MonitoringAnswerTemporaryStorage.UpdateAnswer(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, productId, questionInternalId, answerString, isUploaded, lastPhotoModification);
		}

		internal void UpdateUserAction(int productId, int questionInternalId, int? userActionInternalId)
		{
			MonitoringAnswerTemporaryStorage.UpdateUserAction(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, productId, questionInternalId, userActionInternalId);
		}

		/// <summary>
		/// Unlike UpdateAnswer and UpdateUserAction, this call does not pass the monitoring id to
		/// the storage.
		/// </summary>
		internal void UpdateMarkedAction(int productId, int questionInternalId, bool mark)
		{
			MonitoringAnswerTemporaryStorage.UpdateMarkedAction(MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId, mark);
		}

		internal void UpdateProductCategoryUserAction(int productCatId, int questionInternalId, int? userActionId)
		{
			MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductCategoryRowUserAction(MonitoringAnswer.TemporaryAnswerInternalId, productCatId, questionInternalId, userActionId);
		}

		#endregion

		#region Validation

		/// <summary>
		/// Adds the all-products warning only when the MandatoryRows flag is set and the storage
		/// reports unanswered initial products. The repository then gets the result and returns the
		/// object used from then on, so its failures are added to this warning.
		/// </summary>
		internal MonitoringAnswerValidation GetAnswerProductsValidationResult()
		{
			MonitoringAnswerValidation result = new MonitoringAnswerValidation();

			if (MonitoringAnswer.Flags.IsSet(EditableMonitoringAnswer.MandatoryRows) && MonitoringAnswerTemporaryStorage.CheckNotAllInitProductsAnswered(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId))
			{
				MonitoringAnswerValidationResult failedValidation = new MonitoringAnswerValidationResult(ValidationResultType.Warning, MonitoringAnswerValidationFailure.MonitoringMustHaveAllProductsAnswered);
				result.AddFailedValidation(failedValidation);
			}

			result = _monitoringValidationRepository.GetAnswerValidationProducts(result);

			return result;
		}

		internal MonitoringAnswerValidation GetAnswerHierarchyValidationResult(MonitoringDefaultHierarchyType hierarchyType, Product product)
		{
			return _monitoringValidationRepository.GetAnswerValidationHierarchy(hierarchyType, product);
		}

		internal MonitoringQuestionValidation GetQuestionProductValidationResult(MonitoringQuestion question, EditableMonitoringProduct monitoringProduct)
		{
			return _monitoringValidationRepository.GetQuestionValidation(question, monitoringProduct);
		}

		/// <summary>
		/// The cache is updated with the given total space first, so the read that follows reflects
		/// this value. Reversing the two calls could return a stale validation.
		/// </summary>
		internal MonitoringQuestionValidation GetQuestionBrandValidationResult(MonitoringQuestion question, int brandInternalId, int brandHierarchyInternalId, decimal totalSpaceValue)
		{
			_monitoringValidationRepository.UpdateCachedQuestionValidationOnBrand(question, brandInternalId, brandHierarchyInternalId, totalSpaceValue);
			return _monitoringValidationRepository.GetCachedQuestionValidationOnBrand(question, brandInternalId, brandHierarchyInternalId);
		}

		/// <summary>
		/// Works like the brand variant, refreshing the cached codelist validation with the total
		/// space before reading it.
		/// </summary>
		internal MonitoringQuestionValidation GetQuestionCodelistValidationResult(MonitoringQuestion question, int codelistInternalId, int codelistItemInternalId, decimal totalSpaceValue)
		{
			_monitoringValidationRepository.UpdateCachedQuestionValidationOnCodelist(question, codelistInternalId, codelistItemInternalId, totalSpaceValue);
			return _monitoringValidationRepository.GetCachedQuestionValidationOnCodelist(question, codelistInternalId, codelistItemInternalId);
		}

		/// <summary>
		/// Works like the brand variant, updating the cached category validation before reading it.
		/// </summary>
		internal MonitoringQuestionValidation GetQuestionCategoryValidationResult(MonitoringQuestion question, int categoryInternalId, decimal totalSpace)
		{
			_monitoringValidationRepository.UpdateCachedQuestionValidationOnCategory(question, categoryInternalId, totalSpace);
			return _monitoringValidationRepository.GetCachedQuestionValidationOnCategory(question, categoryInternalId);
		}

		internal MonitoringAnswerValidation GetCategoryNodeValidationResult(int categoryInternalId)
		{
			return _monitoringValidationRepository.GetValidationOnCategory(categoryInternalId);
		}

		internal MonitoringAnswerValidation GetCategorySubNodesValidationResult(int categoryInternalId)
		{
			return _monitoringValidationRepository.GetHierarchyValidationOnCategory(categoryInternalId);
		}

		internal MonitoringAnswerValidation GetCategoryProductsValidationResult(int categoryInternalId)
		{
			return _monitoringValidationRepository.GetProductValidationOnCategory(categoryInternalId);
		}

		internal MonitoringAnswerValidation GetBrandNodeValidationResult(int brandInternalId, int brandHierarchyInternalId)
		{
			return _monitoringValidationRepository.GetValidationOnBrand(brandInternalId, brandHierarchyInternalId);
		}

		internal MonitoringAnswerValidation GetBrandSubNodesValidationResult(int brandInternalId, int brandHierarchyInternalId)
		{
			return _monitoringValidationRepository.GetHierarchyValidationOnBrand(brandInternalId, brandHierarchyInternalId);
		}

		internal MonitoringAnswerValidation GetCodelistSubNodesValidationResult(int codelistInternalId, int codelistItemInternalId)
		{
			return _monitoringValidationRepository.GetHierarchyValidationOnCodelist(codelistInternalId, codelistItemInternalId);
		}

		internal MonitoringAnswerValidation GetBrandProductsValidationResult(int brandInternalId, int brandHierarchyInternalId)
		{
			return _monitoringValidationRepository.GetProductValidationOnBrand(brandInternalId, brandHierarchyInternalId);
		}

		internal MonitoringAnswerValidation GetCodelistProductsValidationResult(int codelistInternalId, int codelistItemInternalId)
		{
			return _monitoringValidationRepository.GetProductValidationOnCodelist(codelistInternalId, codelistItemInternalId);
		}

		internal int GetProductValidationCount()
		{
			return _monitoringValidationRepository.GetProductValidationCount();
		}

		internal int GetHierarchyValidationCount(MonitoringDefaultHierarchyType hierarchyType)
		{
			return _monitoringValidationRepository.GetHierarchyValidationCount(hierarchyType);
		}

		#endregion

		#region Last Answer

		/// <summary>
		/// The configured LastAnswerFollow mode chooses the query. For any value other than User or
		/// Customer the result stays null.
		/// </summary>
		internal string GetLastDbAnswer(int productInternalId, int? questionInternalId)
		{
			string result = null;

			switch (Configuration.LastAnswerFollow)
			{
				case LastAnswerFollow.User:
					result = GetLastDbAnswerFollowUser(productInternalId, questionInternalId);
					break;
				case LastAnswerFollow.Customer:
					result = GetLastDbAnswerFollowCustomer(productInternalId, questionInternalId);
					break;
			}
			return result;
		}

		internal string GetLastDbAnswerFollowUser(int productInternalId, int? questionInternalId)
		{
			// ExecuteScalar returns the first column of the single row that the statement's limit
			// 1 allows.
			return DatabaseContext.Current.Database.ExecuteScalar<string>(
				MonitoringLastAnswerFollowUserStatement,
				true,
				new DbIntParameter("@mtdId", MonitoringAnswer.MonitoringId),
				new DbIntParameter("@mtdrId", questionInternalId),
				new DbIntParameter("@userId", MonitoringAnswer.UserId),
				new DbIntParameter("@customerId", MonitoringAnswer.Customer.CustomerInternalId),
				new DbIntParameter("@prdId", productInternalId));
		}

		internal string GetLastDbAnswerFollowCustomer(int productInternalId, int? questionInternalId)
		{
			string result = null;
			// The union query returns at most one row. If there is no row the result stays null,
			// and the row is disposed after its LastAnswer column is read.
			using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
				MonitoringLastAnswerFollowCustomerStatement,
				true,
				new DbIntParameter("@mtdId", MonitoringAnswer.MonitoringId),
				new DbIntParameter("@mtdrId", questionInternalId),
				new DbIntParameter("@customerId", MonitoringAnswer.Customer.CustomerInternalId),
				new DbIntParameter("@prdId", productInternalId)))
			{
				if (row != null)
				{
					result = row.GetStringValue("LastAnswer", true);
				}
			}

			return result;
		}

		#endregion

		#region DB

		/// <summary>
		/// The header is always stored with answered-by-user false. The monitoring, customer,
		/// activity and active deployment ids are read from the current answer and its definition.
		/// </summary>
		private void InsertAnswerHeader(int answerId, int userId, DateTime answeredDate)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerHeaderStatement,
				true,
				new DbIntParameter("@mtaId", answerId),
				new DbIntParameter("@mtdId", MonitoringAnswer.MonitoringId),
				new DbDateTimeParameter("@mtdDateTime", answeredDate),
				new DbBoolParamter("@answeredByUser", false),
				new DbIntParameter("@cusId", MonitoringAnswer.Customer.CustomerInternalId),
				new DbIntParameter("@usrId", userId),
				new DbIntParameter("@appId", MonitoringAnswer.ActivityId),
				new DbIntParameter("@activeDeploymentId", MonitoringAnswer.MonitoringDefinition.ActiveDeploymentInternalId));
		}

		/// <summary>
		/// Sets answered-by-user back to false on every save.
		/// </summary>
		private void UpdateAnswerHeader(int answerId, DateTime answeredDate)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerHeadertatement,
				true,
				new DbDateTimeParameter("@mtdDateTime", answeredDate),
				new DbBoolParamter("@answeredByUser", false),
				new DbIntParameter("@mtaId", answerId)
				);
		}

		private void DeleteAnswerImportLogs(int answerId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeleteImportLogsStatement,
				true,
				new DbIntParameter("@mtaId", answerId)
				);
		}

		/// <summary>
		/// The file name parameters take the values from the log object as they are, and the import
		/// time is the log's own ImportedAt, not the save time.
		/// </summary>
		private void SaveAnswerImportLog(int answerId, MonitoringAnswerImportLog log)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(
				InsertMonitoringAnsImportLogStatement,
				true,
				new DbIntParameter("@answerId", answerId),
				new DbGuidParameter("@logId", log.LogInternalId),
				new DbStringParameter("@fileName", log.FileName, true),
				new DbStringParameter("@resultFileName", log.ResultFileName, true),
				new DbDateTimeParameter("@importedAt", log.ImportedAt));
		}

		#endregion
	}
}
