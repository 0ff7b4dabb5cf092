/*
 * Turns a monitoring result into the MonitoringResponse XML string. It has two shapes. The
 * positive one, built from a MonitoringResponse, holds the definition and answer ids followed by
 * the Products, ProductCategories, BrandHierarchies, ProductCodelists and Scenes sections, in that
 * order. Each section has one child per item, and each product or hierarchy item holds an Answers
 * list of question id and value pairs. The negative one, built from plain ids, holds the two ids
 * and the caller's errors element copied in unchanged. The element names in the constants at the
 * end define the output format, so renaming one changes what the receiver gets.
 */
using System.Xml.Linq;
using DalleZo.Dir.Contract;

namespace AndroidPushNotificationService.Monitorings
{
    /// <summary>
    /// Creates MonitoringResponse.xml for send as result of process
    /// monitoring push notifications.
    /// </summary>
    internal class MonitoringResponseXml
    {
        /// <summary>
        /// Positive shape; the document is serialized with no XML declaration.
        /// </summary>
        internal string GetXmlAsString(MonitoringResponse monitoringResponse)
        {
            return GetXml(monitoringResponse).ToString();
        }

        /// <summary>
        /// Negative shape, used when the notification reported a failed status.
        /// </summary>
        internal string GetXmlAsString(string monitoringDefinitionId, string monitoringAnswerId, XElement errors)
        {
            return GetXml(monitoringDefinitionId, monitoringAnswerId, errors).ToString();
        }

        /// <summary>
        /// Gives MonitoringResponse, MonitoringDefinitionId, MonitoringAnswerId and then the errors
        /// element, if any.
        /// </summary>
        private XDocument GetXml(string monitoringDefinitionId, string monitoringAnswerId, XElement errors)
        {
            XDocument xDocument = new XDocument();
            XElement elementMonitoringResult = new XElement(ElementMonitoringResponseName);
            XElement elementMonitoringDefinitionId = new XElement(ElementMonitoringDefinitionIdName, monitoringDefinitionId);
            elementMonitoringResult.Add(elementMonitoringDefinitionId);

            XElement elementMonitoringAnswerId = new XElement(ElementMonitoringAnswerIdName, monitoringAnswerId);
            elementMonitoringResult.Add(elementMonitoringAnswerId);

            // LINQ to XML ignores null content, so a notification with no Errors element yields
            // just the two id elements.
            elementMonitoringResult.Add(errors);

            xDocument.Add(elementMonitoringResult);
            return xDocument;
        }

        /// <summary>
        /// Every section element is added even when its collection is empty, so the receiver always
        /// sees, for example, an empty Products element rather than a missing one.
        /// </summary>
        private XDocument GetXml(MonitoringResponse monitoringResponse)
        {
            XDocument xDocument = new XDocument();
            XElement elementMonitoringResult = new XElement(ElementMonitoringResponseName);

            // Ids are written through the XElement content conversion, so a value 12 becomes the
            // text 12.
            var elementMonitoringDefinitionId = new XElement(ElementMonitoringDefinitionIdName, monitoringResponse.MonitoringDefId);
            elementMonitoringResult.Add(elementMonitoringDefinitionId);

            var elementMonitoringAnswerId = new XElement(ElementMonitoringAnswerIdName, monitoringResponse.MonitoringAnsId);
            elementMonitoringResult.Add(elementMonitoringAnswerId);

            var elementProducts = new XElement(ElementProductsName);
            AddProducts(monitoringResponse, elementProducts);
            elementMonitoringResult.Add(elementProducts);

            var elementProductCategories = new XElement(ElementProductCategoriesName);
            AddProductCategories(monitoringResponse, elementProductCategories);
            elementMonitoringResult.Add(elementProductCategories);

            var elementBrandHierarchies = new XElement(ElementBrandHierarchiesName);
            AddBrandHierarchies(monitoringResponse, elementBrandHierarchies);
            elementMonitoringResult.Add(elementBrandHierarchies);

            var elementProductCodelists = new XElement(ElementProductCodelistsName);
            AddProductCodelists(monitoringResponse, elementProductCodelists);
            elementMonitoringResult.Add(elementProductCodelists);

            var elementScenes = new XElement(ElementScenesName);
            AddMonitoringScenes(monitoringResponse, elementScenes);
            elementMonitoringResult.Add(elementScenes);

            xDocument.Add(elementMonitoringResult);
            return xDocument;
        }

        /// <summary>
        /// Writes one Product per item: its ProductInternalId, then an Answers list from its
        /// questions.
        /// </summary>
        private static void AddProducts(MonitoringResponse monitoringResponse, XElement elementProducts)
        {
            foreach (var rallatoMonitoringProduct in monitoringResponse.Products)
            {
                var elementProduct = new XElement(ElementProductName);

                var elementProductInternalId = new XElement(ElementProductInternalIdName, rallatoMonitoringProduct.ProductId);
                elementProduct.Add(elementProductInternalId);

                var elementAnswers = new XElement(ElementAnswersName);
                AddProductMonitoringAnswers(rallatoMonitoringProduct, elementAnswers);
                // Unlike the hierarchy helpers, product answers are attached here by the caller,
                // not inside AddProductMonitoringAnswers.
                elementProduct.Add(elementAnswers);

                elementProducts.Add(elementProduct);
            }
        }

        /// <summary>
        /// Each question becomes Answer with QuestionInternalId and Value; a product with questions
        /// 3 and 4 gets two Answer children in that order.
        /// </summary>
        private static void AddProductMonitoringAnswers(DirMonitoringProduct rallatoMonitoringProduct, XElement elementAnswers)
        {
            foreach (var rallatoMonitoringQuestion in rallatoMonitoringProduct.Questions)
            {
                var elementAnswer = new XElement(ElementAnswerName);

                var questionInternalId = new XElement(ElementQuestionInternalIdName, rallatoMonitoringQuestion.QuestionId);
                elementAnswer.Add(questionInternalId);

                // The automatic answer is the value sent back; a null answer gives an empty Value
                // element.
                var elementValue = new XElement(ElementValueName, rallatoMonitoringQuestion.AutomaticAnswer);
                elementAnswer.Add(elementValue);

                elementAnswers.Add(elementAnswer);
            }
        }

        /// <summary>
        /// Each scene gives SceneTypeId, Sequence and the two link elements, in collection order.
        /// </summary>
        private static void AddMonitoringScenes(MonitoringResponse monitoringResponse, XElement elementScenes)
        {
            foreach (var rallatoMonitoringScene in monitoringResponse.Scenes)
            {
                var elementScene = new XElement(ElementSceneName);

                var elementSceneTypeId = new XElement(ElementSceneTypeIdName, rallatoMonitoringScene.SceneTypeId);
                elementScene.Add(elementSceneTypeId);

                var elementSequence = new XElement(ElementSequenceName, rallatoMonitoringScene.SeqNo);
                elementScene.Add(elementSequence);

                // The heat-map and stitched-photo URLs are written as element text, not as
                // attributes.
                var elementHeatMapLink = new XElement(ElementHeatMapLinkName, rallatoMonitoringScene.HeatMapUrl);
                elementScene.Add(elementHeatMapLink);
                var elementStitchedPhotoLink = new XElement(ElementStitchedPhotoLinkName, rallatoMonitoringScene.StitchedPhotoUrl);
                elementScene.Add(elementStitchedPhotoLink);

                elementScenes.Add(elementScene);
            }
        }

        /// <summary>
        /// Each category gives ProductCategoryInternalId and Answers; the helper attaches the
        /// Answers element itself.
        /// </summary>
        private static void AddProductCategories(MonitoringResponse monitoringResponse, XElement elementProductCategories)
        {
            foreach (var rallatoMonitoringProductCategory in monitoringResponse.ProductCategories)
            {
                var elementProductCategory = new XElement(ElementProductCategoryName);

                var elementProductCategoryInternalId = new XElement(ElementProductCategoryInternalIdName, rallatoMonitoringProductCategory.ProductCategoryId);
                elementProductCategory.Add(elementProductCategoryInternalId);

                var elementAnswers = new XElement(ElementAnswersName);
                AddHierarchyMonitoringAnswers(rallatoMonitoringProductCategory.Questions, elementAnswers, elementProductCategory);

                elementProductCategories.Add(elementProductCategory);
            }
        }

        /// <summary>
        /// NodeId is written before HierarchyId, then Answers, and the receiver gets the elements
        /// in that order.
        /// </summary>
        private static void AddBrandHierarchies(MonitoringResponse monitoringResponse, XElement elementBrandHierarchies)
        {
            foreach (var rallatoMonitoringBrandHierarchy in monitoringResponse.BrandHierarchies)
            {
                var elementBrandHierarchy = new XElement(ElementBrandHierarchyName);

                var elementNodeId = new XElement(ElementNodeIdName, rallatoMonitoringBrandHierarchy.NodeId);
                var elementHierarchyId = new XElement(ElementHierarchyIdName, rallatoMonitoringBrandHierarchy.HierarchyId);

                elementBrandHierarchy.Add(elementNodeId);
                elementBrandHierarchy.Add(elementHierarchyId);

                var elementAnswers = new XElement(ElementAnswersName);
                AddHierarchyMonitoringAnswers(rallatoMonitoringBrandHierarchy.Questions, elementAnswers, elementBrandHierarchy);

                elementBrandHierarchies.Add(elementBrandHierarchy);
            }
        }

        /// <summary>
        /// Each codelist entry carries its id and key before its Answers.
        /// </summary>
        private static void AddProductCodelists(MonitoringResponse monitoringResponse, XElement elementProductCodelists)
        {
            foreach (var productCodelist in monitoringResponse.ProductCodelists)
            {
                var elementProductCodelist = new XElement(ElementProductCodelistName);

                var elementProductCodelistId = new XElement(ElementProductCodelistIdName, productCodelist.ProductCodelistId);
                var elementProductCodelistKey = new XElement(ElementProductCodelistKeyName, productCodelist.ProductCodelistKey);

                elementProductCodelist.Add(elementProductCodelistId);
                elementProductCodelist.Add(elementProductCodelistKey);

                var elementAnswers = new XElement(ElementAnswersName);
                AddHierarchyMonitoringAnswers(productCodelist.Questions, elementAnswers, elementProductCodelist);

                elementProductCodelists.Add(elementProductCodelist);
            }
        }

        /// <summary>
        /// Shared by categories, brand hierarchies and codelists; it fills elementAnswers and then
        /// appends it to elementHierarchy, so callers must not add it again.
        /// </summary>
        private static void AddHierarchyMonitoringAnswers(System.Collections.Generic.IEnumerable<DirMonitoringQuestion> rallatoMonitoringQuestions, XElement elementAnswers, XElement elementHierarchy)
        {
            foreach (var rallatoMonitoringQuestion in rallatoMonitoringQuestions)
            {
                var elementAnswer = new XElement(ElementAnswerName);

                var questionInternalId = new XElement(ElementQuestionInternalIdName, rallatoMonitoringQuestion.QuestionId);
                elementAnswer.Add(questionInternalId);

                var elementValue = new XElement(ElementValueName, rallatoMonitoringQuestion.AutomaticAnswer);
                elementAnswer.Add(elementValue);

                elementAnswers.Add(elementAnswer);
            }
            // Appended even when no questions were given, which leaves an empty Answers element.
            elementHierarchy.Add(elementAnswers);
        }

        /// <summary>
        /// Element names of the response format; the Answers and Answer names are shared by all
        /// sections.
        /// </summary>
        private const string ElementMonitoringResponseName = "MonitoringResponse";
        private const string ElementMonitoringDefinitionIdName = "MonitoringDefinitionId";
        private const string ElementMonitoringAnswerIdName = "MonitoringAnswerId";

        private const string ElementProductsName = "Products";
        private const string ElementProductName = "Product";
        private const string ElementProductInternalIdName = "ProductInternalId";

        private const string ElementAnswersName = "Answers";
        private const string ElementAnswerName = "Answer";
        private const string ElementQuestionInternalIdName = "QuestionInternalId";
        private const string ElementValueName = "Value";

        private const string ElementProductCategoriesName = "ProductCategories";
        private const string ElementProductCategoryName = "ProductCategory";
        private const string ElementProductCategoryInternalIdName = "ProductCategoryInternalId";

        private const string ElementScenesName = "Scenes";
        private const string ElementSceneName = "Scene";
        private const string ElementSceneTypeIdName = "SceneTypeId";
        private const string ElementSequenceName = "Sequence";
        private const string ElementHeatMapLinkName = "HeatMapLink";
        private const string ElementStitchedPhotoLinkName = "StitchedPhotoLink";

        private const string ElementBrandHierarchiesName = "BrandHierarchies";
        private const string ElementBrandHierarchyName = "BrandHierarchy";
        private const string ElementNodeIdName = "NodeId";
        private const string ElementHierarchyIdName = "HierarchyId";

        private const string ElementProductCodelistsName = "ProductCodelists";
        private const string ElementProductCodelistName = "ProductCodelist";
        private const string ElementProductCodelistIdName = "ProductCodelistId";
        private const string ElementProductCodelistKeyName = "ProductCodelistKey";
    }
}
