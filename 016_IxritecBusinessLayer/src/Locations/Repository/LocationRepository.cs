/*
 * Persists a location together with its POS materials, elements and per-product answers, removes
 * all of those rows again, and checks whether a location is complete enough. `Save` runs in one
 * database transaction: it inserts or updates the LocationData row, then deletes the child rows
 * and rebuilds them from the in-memory collections, generating fresh element and answer ids.
 * `Delete` removes child rows before the LocationData row they key on, also in one transaction.
 * `Save` and `Validate` both call `LoadAllNullItems` so the nested collections are loaded before
 * they are walked. The repository holds no state of its own; every call goes through
 * `DatabaseContext.Current.Database`.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using System;

namespace Ixritec.BusinessLayer.Locations.Repository
{
   internal class LocationRepository
   {
      /// <summary>
      /// One row per location; LD_ID comes from the id generator and LD_IssuedAt from
      /// `CurrentDateTime` at the moment of the first save.
      /// </summary>
      private const string InsertLocationDataStatemnet = @"
         insert into LocationData(
            LD_ID, 
            LD_LocationArea, 
            LD_IssuedBy, 
            LD_IssuedAt, 
            ST_ID, 
            CUS_ID, 
            APP_ID, 
            LD_Photo_StorageFileName)
         values ( 
            @locationId,
            @LocationArea,
            @IssuedBy,
            @IssuedAt,
            @salesTeamId,
            @customerId,
            @activityId,
            @photo)";

      private const string InsertLocationDataPosStatemnet = @"
         insert into LocationDataPOS(
            LD_ID, 
            LDP_Type)
         values ( 
            @locationId,
            @typeId)";

      private const string InsertLocationDataElementStatemnet = @"
         insert into LocationDataElement(
            LD_ID, 
            LDE_ID, 
            LDE_Type)
         values ( 
            @locationId,
            @elementId,
            @typeId)";

      /// <summary>
      /// One row per answered product inside one element; the four number, decimal and
      /// one-from-many slots are filled in `Save` by matching each question's field id name.
      /// </summary>
      private const string InsertLocationDataProductAnswerStatemnet = @"
         insert into LocationDataProductAnswer(
            LD_ID, 
            LDE_ID, 
            LDPA_ID, 
            PRD_ID, 
            LDPA_Number1, 
            LDPA_Number2, 
            LDPA_Number3, 
            LDPA_Number4, 
            LDPA_DecimalNumber1, 
            LDPA_DecimalNumber2, 
            LDPA_DecimalNumber3, 
            LDPA_DecimalNumber4, 
            LDPA_OneFromMany1, 
            LDPA_OneFromMany2, 
            LDPA_OneFromMany3, 
            LDPA_OneFromMany4)
         values ( 
            @locationId,
            @elementId,
            @answerId,
            @productId,
            @number1,
            @number2,
            @number3,
            @number4,
            @decimalNumber1,
            @decimalNumber2,
            @decimalNumber3,
            @decimalNumber4,
            @oneFromMany1,
            @oneFromMany2,
            @oneFromMany3,
            @oneFromMany4)";

      /// <summary>
      /// Links a newly inserted location to the activity that created it; written only on the
      /// insert path of `Save` and removed first by `Delete`.
      /// </summary>
      private const string InsertTmpTemporaryLocationAnswerStatement = @"
         insert into EditableLocationAnswers
            (LD_ID,               
             APP_ID)
         values
            (@ldId,
             @appId)";

      private const string DeleteTmpEditableAnswerStatement = @"
         delete from EditableLocationAnswers
          where EditableLocationAnswers.LD_ID = @ldId";

      /// <summary>
      /// Only the area and photo change on later saves; issuer, issue time, sales team, customer
      /// and activity keep their inserted values.
      /// </summary>
      private const string UpdateLocationDataStatemnet = @"
         Update LocationData 
            set LD_LocationArea = @LocationArea,  
                LD_Photo_StorageFileName = @photo
         where LD_ID = @locationId";

      private const string DeleteLocationDataStatemnet = @"
         delete from LocationData
          where LocationData.LD_ID = @locationId";

      private const string DeleteLocationDataPosStatemnet = @"
         delete from LocationDataPOS
          where LocationDataPOS.LD_ID = @locationId";

      private const string DeleteLocationDataElementStatemnet = @"
         delete from LocationDataElement
          where LocationDataElement.LD_ID = @locationId";

      private const string DeleteLocationDataProductAnswerStatemnet = @"
         delete from LocationDataProductAnswer
          where LocationDataProductAnswer.LD_ID = @locationId";

      /// <summary>
      /// Deletes in this order: editable answer link, product answers, POS rows, elements, and the
      /// LocationData row last. Product answer rows carry the element id, so they go before the
      /// elements, and everything keyed on LD_ID goes before LocationData.
      /// </summary>
      internal void Delete(Location location)
      {
         var database = DatabaseContext.Current.Database;

         database.ExecuteWithinTransaction(() =>
         {
            database.ExecuteNonQuery(
               DeleteTmpEditableAnswerStatement,
               false,
               new DbIntParameter("ldId", location.LocationInternalId));
            database.ExecuteNonQuery(
               DeleteLocationDataProductAnswerStatemnet,
               false,
               new DbIntParameter("locationId", location.LocationInternalId));

            database.ExecuteNonQuery(
               DeleteLocationDataPosStatemnet,
               false,
               new DbIntParameter("locationId", location.LocationInternalId));

            database.ExecuteNonQuery(
               DeleteLocationDataElementStatemnet,
               false,
               new DbIntParameter("locationId", location.LocationInternalId));

            database.ExecuteNonQuery(
               DeleteLocationDataStatemnet,
               false,
               new DbIntParameter("locationId", location.LocationInternalId));
         });
      }

      /// <summary>
      /// Writes the location, then rebuilds all of its child rows from `location.POSMaterials` and
      /// `location.Elements`; a null `LocationInternalId` selects the insert path, otherwise the
      /// update path.
      /// </summary>
      internal void Save(Location location, Activity currentActivity)
      {
         var database = DatabaseContext.Current.Database;

         database.ExecuteWithinTransaction(() =>
         {
            // The acting user is taken from the activity kind: `User` for a customer activity,
            // `OrganizedBy` otherwise. If `RelatedEntity` and the runtime type disagree, the cast
            // throws `InvalidCastException` and nothing in the transaction runs past it.
            var user =
               currentActivity.RelatedEntity == RelatedEntity.Customer
                  ? ((CustomerActivity) currentActivity).User
                  : ((NonCustomerActivity) currentActivity).OrganizedBy;

            // The generator is tied to the user's device and is reused below for the element and
            // product answer ids.
            var idGenerator = new DatabaseIdGenerator(user.Device);
            if (location.LocationInternalId == null)
            {
               // The new id is written onto the location object before the insert, so the child
               // rows below use the same LD_ID.
               location.LocationInternalId = idGenerator.GenerateTabId(DatabaseTable.Location);

               database.ExecuteNonQuery(
                  InsertLocationDataStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId),
                  new DbIntParameter("LocationArea", location.Area.LocationAreaInternalId),
                  new DbIntParameter("IssuedBy", user.UserInternalId),
                  new DbDateTimeParameter("IssuedAt", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("salesTeamId", location.SalesTeamInternalId),
                  new DbIntParameter("customerId", location.Customer.CustomerInternalId),
                  new DbIntParameter("activityId", currentActivity.GetActivityInternalId()),
                  new DbStringParameter("photo", location.PhotoName, trim: true)
                  );

               // The editable answer link is written only when the location is first created;
               // later saves leave it in place.
               database.ExecuteNonQuery(
                  InsertTmpTemporaryLocationAnswerStatement,
                  false,
                  new DbIntParameter("ldId", location.LocationInternalId),
                  new DbIntParameter("appId", currentActivity.GetActivityInternalId()));

               LoadAllNullItems(location);
            }
            else
            {
               database.ExecuteNonQuery(
                  UpdateLocationDataStatemnet,
                  false,
                  new DbIntParameter("LocationArea", location.Area.LocationAreaInternalId),
                  new DbStringParameter("photo", location.PhotoName, trim: true),
                  new DbIntParameter("locationId", location.LocationInternalId)
                  );

               // Collections are loaded here, before the child rows are deleted below, because the
               // rows are then reinserted from these in-memory collections.
               LoadAllNullItems(location);

               // All POS, product answer and element rows of the location are cleared and rebuilt
               // by the loops below; product answers go before the elements whose ids they carry.
               database.ExecuteNonQuery(
                  DeleteLocationDataPosStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId));

               database.ExecuteNonQuery(
                  DeleteLocationDataProductAnswerStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId));

               database.ExecuteNonQuery(
                  DeleteLocationDataElementStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId));
            }

            // Runs on both paths: each POS material in the collection becomes one LocationDataPOS
            // row.
            foreach (var material in location.POSMaterials)
            {
               database.ExecuteNonQuery(
                  InsertLocationDataPosStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId),
                  new DbIntParameter("typeId", material.POSMaterialInternalId));
            }

            location.POSMaterials.SetDefaultCondition();

            location.Elements.SetDefaultCondition();

            foreach (var element in location.Elements)
            {
               // Every save gives each element a new max-plus-one id within the location and
               // overwrites the one held in memory, so element ids are not stable from one save to
               // the next.
               element.LocationElelementInternalId =
                  idGenerator.GenerateMaxPlusOneId(
                     DatabaseTable.LocationElement,
                     location.LocationInternalId.Value);

               database.ExecuteNonQuery(
                  InsertLocationDataElementStatemnet,
                  false,
                  new DbIntParameter("locationId", location.LocationInternalId),
                  new DbIntParameter("elementId", element.LocationElelementInternalId),
                  new DbIntParameter("typeId", element.LocationElementDefinitionInternalId));

               foreach (var product in element.Products)
               {
                  // Answer ids are generated within the pair of location id and element id, so
                  // numbering is separate for each element.
                  product.LocationProductInternalId =
                     idGenerator.GenerateMaxPlusOneId(
                        DatabaseTable.LocationProductAnswer,
                        location.LocationInternalId.Value,
                        element.LocationElelementInternalId.Value);

                  // All twelve slots start null and a question fills only the slot named by its
                  // field id; field ids outside these twelve names are ignored, and if two
                  // questions share a field id the later one wins.
                  int? number1 = null;
                  int? number2 = null;
                  int? number3 = null;
                  int? number4 = null;
                  decimal? decimalNumber1 = null;
                  decimal? decimalNumber2 = null;
                  decimal? decimalNumber3 = null;
                  decimal? decimalNumber4 = null;
                  int? oneFromMany1 = null;
                  int? oneFromMany2 = null;
                  int? oneFromMany3 = null;
                  int? oneFromMany4 = null;

                  foreach (var question in product.Questions)
                  {
                     // The field id decides the cast: for example, a question with field id
                     // "Number2" must be a `NumericLocationQuestion`, or the cast throws and the
                     // transaction does not complete.
                     switch (question.LocationQuestionFieldId)
                     {
                        case "DecimalNumber1":
                           decimalNumber1 = ((DecimalLocationQuestion) question).Answer;
                           break;
                        case "DecimalNumber2":
                           decimalNumber2 = ((DecimalLocationQuestion) question).Answer;
                           break;
                        case "DecimalNumber3":
                           decimalNumber3 = ((DecimalLocationQuestion) question).Answer;
                           break;
                        case "DecimalNumber4":
                           decimalNumber4 = ((DecimalLocationQuestion) question).Answer;
                           break;
                        case "Number1":
                           number1 = ((NumericLocationQuestion) question).Answer;
                           break;
                        case "Number2":
                           number2 = ((NumericLocationQuestion) question).Answer;
                           break;
                        case "Number3":
                           number3 = ((NumericLocationQuestion) question).Answer;
                           break;
                        case "Number4":
                           number4 = ((NumericLocationQuestion) question).Answer;
                           break;
                        case "OneFromMany1":
                           // A one-from-many slot stores the internal id of the chosen option, or
                           // null when no option is chosen.
                           oneFromMany1 = ((OneFromManyLocationQuestion)question).Answer == null ? (int?) null : ((OneFromManyLocationQuestion) question).Answer.OneFromManyLocationQuestionAnswerOptionInternalId;
                           break;
                        case "OneFromMany2":
                           oneFromMany2 = ((OneFromManyLocationQuestion) question).Answer == null ? (int?) null : ((OneFromManyLocationQuestion) question).Answer.OneFromManyLocationQuestionAnswerOptionInternalId;
                           break;
                        case "OneFromMany3":
                           oneFromMany3 = ((OneFromManyLocationQuestion) question).Answer == null ? (int?) null : ((OneFromManyLocationQuestion) question).Answer.OneFromManyLocationQuestionAnswerOptionInternalId;
                           break;
                        case "OneFromMany4":
                           oneFromMany4 = ((OneFromManyLocationQuestion) question).Answer == null ? (int?) null : ((OneFromManyLocationQuestion) question).Answer.OneFromManyLocationQuestionAnswerOptionInternalId;
                           break;
                     }
                  }

                  // A row is written only when at least one slot has a value. A product whose
                  // questions are all unanswered leaves no row, although an answer id was already
                  // generated for it above.
                  if (number1.HasValue || number2.HasValue || number3.HasValue || number4.HasValue
                      || decimalNumber1.HasValue || decimalNumber2.HasValue || decimalNumber3.HasValue || decimalNumber4.HasValue
                      || oneFromMany1.HasValue || oneFromMany2.HasValue || oneFromMany3.HasValue || oneFromMany4.HasValue)
                  {
                     database.ExecuteNonQuery(
                        InsertLocationDataProductAnswerStatemnet,
                        false,
                        new DbIntParameter("locationId", location.LocationInternalId),
                        new DbIntParameter("elementId", element.LocationElelementInternalId),
                        new DbIntParameter("answerId", product.LocationProductInternalId),
                        new DbIntParameter("productId", product.ProductInternalId),
                        new DbIntParameter("number1", number1),
                        new DbIntParameter("number2", number2),
                        new DbIntParameter("number3", number3),
                        new DbIntParameter("number4", number4),
                        new DbDecimalParameter("decimalNumber1", decimalNumber1),
                        new DbDecimalParameter("decimalNumber2", decimalNumber2),
                        new DbDecimalParameter("decimalNumber3", decimalNumber3),
                        new DbDecimalParameter("decimalNumber4", decimalNumber4),
                        new DbIntParameter("oneFromMany1", oneFromMany1),
                        new DbIntParameter("oneFromMany2", oneFromMany2),
                        new DbIntParameter("oneFromMany3", oneFromMany3),
                        new DbIntParameter("oneFromMany4", oneFromMany4));
                  }
               }
            }
         });
      }

      /// <summary>
      /// Returns a `LocationValidation` with up to two failures. Setup is incomplete when the area
      /// is null, there are no elements, or some element has no answered question in any of its
      /// products. A mandatory-question failure is raised only for a product that has at least one
      /// answer and also an unanswered mandatory question. For example, Number1 = 5 with an
      /// unanswered mandatory OneFromMany1 adds `MandatoryQuestionHasNoAnswer`, while a product
      /// with no answers at all adds nothing for that product.
      /// </summary>
      internal LocationValidation Validate(Location location)
      {
         var validation = new LocationValidation();
         var isSetupIncomplete = false;
         var isMandatoryQuestionWithoutAnswer = false;

         // A missing area does not stop the method; the collections are still loaded and the
         // element checks still run.
         if (location.Area == null)
         {
            isSetupIncomplete = true;
         }

         LoadAllNullItems(location);

         // `validation.Result` is read here and below before this method has added any failure to
         // `validation`.
         if (validation.Result && location.Elements.Count <= 0)
         {
            isSetupIncomplete = true;
         }

         if (validation.Result)
         {
            foreach (var element in location.Elements)
            {
               // An element counts as complete as soon as any question of any of its products has
               // an answer; an element with no products stays incomplete.
               var isElementCompleted = false;
               foreach (var product in element.Products)
               {
                  var isProductWithAnswer = false;
                  var isProductWithUnAnsweredMandatoryQuestion = false;
                  foreach (var question in product.Questions)
                  {
                     var hasAnswer = false;

                     // A field id outside these twelve names leaves `hasAnswer` false, so such a
                     // question counts as unanswered and, if mandatory, marks its product.
                     switch (question.LocationQuestionFieldId)
                     {
                        case "DecimalNumber1":
                        case "DecimalNumber2":
                        case "DecimalNumber3":
                        case "DecimalNumber4":
                           hasAnswer = ((DecimalLocationQuestion) question).Answer.HasValue;
                           break;
                        case "Number1":
                        case "Number2":
                        case "Number3":
                        case "Number4":
                           hasAnswer = ((NumericLocationQuestion) question).Answer.HasValue;
                           break;
                        case "OneFromMany1":
                        case "OneFromMany2":
                        case "OneFromMany3":
                        case "OneFromMany4":
                           hasAnswer = ((OneFromManyLocationQuestion) question).Answer != null;
                           break;
                     }

                     if (hasAnswer)
                     {
                        isElementCompleted = true;
                        isProductWithAnswer = true;
                     }
                     else if (question.IsMandatory)
                     {
                        isProductWithUnAnsweredMandatoryQuestion = true;
                     }
                  }
                  if (isProductWithAnswer && isProductWithUnAnsweredMandatoryQuestion)
                  {
                     isMandatoryQuestionWithoutAnswer = true;
                  }

               }

               // One incomplete element is enough to mark the whole setup incomplete.
               if (isElementCompleted == false)
               {
                  isSetupIncomplete = true;
               }
            }
         }

         if (isSetupIncomplete)
         {
            validation.AddFailedValidation(LocationValidationFailure.LocationSetupIsIncomplete);
         }

         if (isMandatoryQuestionWithoutAnswer)
         {
            validation.AddFailedValidation(LocationValidationFailure.MandatoryQuestionHasNoAnswer);
         }

         return validation;
      }

      /// <summary>
      /// Loads each level only when its items are not loaded yet, then calls `LoadAllNullItems` on
      /// the POS materials and on each product's questions. This reaches every question under every
      /// element, so `Save` and `Validate` can walk the full tree.
      /// </summary>
      private void LoadAllNullItems(Location location)
      {
         if (location.POSMaterials.IsLoadedItems() == false)
         {
            location.POSMaterials.LoadItems();
         }

         location.POSMaterials.LoadAllNullItems();

         if (location.Elements.IsLoadedItems() == false)
         {
            location.Elements.LoadItems();
         }

         foreach (var element in location.Elements)
         {
            if (element.Products.IsLoadedItems() == false)
            {
               element.Products.LoadItems();
            }

            foreach (var product in element.Products)
            {
               if (product.Questions.IsLoadedItems() == false)
               {
                  product.Questions.LoadItems();
               }

               product.Questions.LoadAllNullItems();
            }
         }
      }
   }
}
