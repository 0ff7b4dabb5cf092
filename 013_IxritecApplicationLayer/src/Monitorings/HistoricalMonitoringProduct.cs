/*
 * Wraps a business-layer historical monitoring product so the application layer can read its
 * answers, facings targets, manual-answer flags, marked actions and assortment status
 * asynchronously. Most reads pass a lambda to CustomTaskScheduler.Schedule. The lambda writes into
 * a captured local, which is returned after the await. For most question kinds the manual answer
 * is read first, and the digital-merchandising answer is used only when the manual one is null.
 * The Historical methods find the same product by ProductInternalId inside another
 * HistoricalMonitoringAnswer's product collection, and the trend methods subtract that earlier
 * answer from the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Infrastructure;
using DateMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DateMonitoringQuestion;
using DecimalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DecimalMonitoringQuestion;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using ImageMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ImageMonitoringQuestion;
using IntegerMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.IntegerMonitoringQuestion;
using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
using LogicalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LogicalMonitoringQuestion;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using OneFromManyMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestion;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;
using PriceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.PriceMonitoringQuestion;
using ShelfLevelComplianceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ShelfLevelComplianceMonitoringQuestion;
using TextMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.TextMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// The same business object goes to the base Product constructor, so general product data comes
    /// from Product while monitoring data comes from the wrapped object.
    /// </summary>
    public class HistoricalMonitoringProduct : Product
    {
        /// <summary>
        /// Business object that every answer, target, manual-flag, marked-action and
        /// assortment-status read is delegated to; it is also exposed internally through
        /// MonitoringProduct.
        /// </summary>
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringProduct _historicalMonitoringProduct;
        /// <summary>
        /// Owning answer, used only for additional columns and for the product flag configuration;
        /// none of the answer getters consult it.
        /// </summary>
        private readonly MonitoringAnswer _monitoringAnswer;

        /// <summary>
        /// Internal, so instances are created within this assembly.
        /// HistoricalMonitoringProductCategory does this for each product in a category, passing
        /// its own HistoricalMonitoringAnswer.
        /// </summary>
        internal HistoricalMonitoringProduct(BusinessLayer.Monitorings.HistoricalMonitoringProduct historicalMonitoringProduct, MonitoringAnswer monitoringAnswer) : base(historicalMonitoringProduct)
        {
            _historicalMonitoringProduct = historicalMonitoringProduct;
            _monitoringAnswer = monitoringAnswer;
        }
        internal BusinessLayer.Monitorings.HistoricalMonitoringProduct MonitoringProduct => _historicalMonitoringProduct;

        /// <summary>
        /// Returns null when the business object has no target for the question. When the target's
        /// IsException is set, it is cast to FacingsMonitoringTargetException and wrapped in the
        /// exception subtype, so callers can tell exceptions apart by type while still receiving a
        /// MonitoringFacingsTarget.
        /// </summary>
        public async Task<MonitoringFacingsTarget> GetTargetAsync(FacingsMonitoringQuestion question)
        {
            MonitoringFacingsTarget answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                FacingsMonitoringTarget target = _historicalMonitoringProduct.GetTarget(question.BlFacingsMonitoringQuestion);

                if (target != null)
                {
                    answer = (target.IsException) ?
                        new MonitoringFacingsTargetException((FacingsMonitoringTargetException)target) :
                        new MonitoringFacingsTarget(target);
                }
            });

            return answer;
        }
        /// <summary>
        /// Same result shape as GetTargetAsync, but the target is read from the matching product in
        /// another answer's collection rather than from this product.
        /// </summary>
        public async Task<MonitoringFacingsTarget> GetHistoricalTargetAsync(FacingsMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringFacingsTarget answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {

                HistoricalMonitoringProductCollection historicalMonitoringProducts = historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                // Items are loaded before the lookup by id; every Historical method in this class
                // repeats this load-then-find sequence on each call.
                historicalMonitoringProducts.LoadItems();

                // Matched by ProductInternalId. When the earlier answer has no such product the
                // result is null, and the method then returns null.
                BusinessLayer.Monitorings.HistoricalMonitoringProduct products =
                    historicalMonitoringProducts.GetMonitoringProduct(_historicalMonitoringProduct.ProductInternalId);

                if (products != null)
                {
                    FacingsMonitoringTarget target = products.GetTarget(question.BlFacingsMonitoringQuestion);

                    if (target != null)
                    {
                        answer = (target.IsException) ?
                            new MonitoringFacingsTargetException((FacingsMonitoringTargetException)target) :
                            new MonitoringFacingsTarget(target);
                    }
                }
            });

            return answer;
        }

        /// <summary>
        /// Builds a map from each question's UniqueIdentifier to whether a manual answer exists. An
        /// empty sequence yields an empty dictionary, and Dictionary.Add throws ArgumentException
        /// if two questions share an identifier.
        /// </summary>
        public async Task<Dictionary<string, bool>> HasManualAnswersAsync(IEnumerable<MonitoringQuestion> questions)
        {
            Dictionary<string, bool> answers = new Dictionary<string, bool>();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (MonitoringQuestion question in questions)
                {
                    bool answer = _historicalMonitoringProduct.HasManualAnswer(question.BlMonitoringQuestion);

                    answers.Add(question.UniqueIdentifier, answer);
                }
            });

            return answers;
        }
        /// <summary>
        /// Single-question form of HasManualAnswersAsync, asking the business object in the same
        /// way.
        /// </summary>
        public async Task<bool> HasManualAnswerAsync(MonitoringQuestion question)
        {
            bool answer = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                answer = _historicalMonitoringProduct.HasManualAnswer(question.BlMonitoringQuestion);
            });

            return answer;
        }

        /// <summary>
        /// The manual answer takes precedence, and the digital-merchandising value is requested
        /// only when the manual one is null, so a stored manual value hides any digital one. The
        /// decimal, integer, logical, text, distribution, shelf-level, price, out-of-stock and
        /// facings overloads below follow the same order.
        /// </summary>
        public async Task<DateTime?> GetAnswerAsync(DateMonitoringQuestion question)
        {
            DateTime? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                DateTime? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlDateMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlDateMonitoringQuestion);
            });
            return answer;
        }
        public async Task<decimal?> GetAnswerAsync(DecimalMonitoringQuestion question)
        {
            decimal? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                decimal? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlDecimalMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlDecimalMonitoringQuestion);
            });
            return answer;
        }
        public async Task<int?> GetAnswerAsync(IntegerMonitoringQuestion question)
        {
            int? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                int? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlIntegerMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlIntegerMonitoringQuestion);
            });
            return answer;
        }
        public async Task<bool?> GetAnswerAsync(LogicalMonitoringQuestion question)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                bool? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlLogicalMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlLogicalMonitoringQuestion);
            });
            return answer;
        }
        /// <summary>
        /// Image answers have no digital-merchandising fallback: only the stored file name is read.
        /// BlobFile.LoadExistingFileAsync then runs after the scheduled step, outside
        /// CustomTaskScheduler.
        /// </summary>
        public async Task<BlobFile> GetAnswerAsync(ImageMonitoringQuestion question)
        {
            string fileName = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                fileName = _historicalMonitoringProduct.GetAnswer(question.BlImageMonitoringQuestion);
            });

            return await BlobFile.LoadExistingFileAsync(fileName, false);
        }
        /// <summary>
        /// Business option objects are wrapped in the application-layer option type. The manual
        /// option wins, the digital one is tried only when the manual one is null, and null is
        /// returned when neither exists.
        /// </summary>
        public async Task<Questions.OneFromManyMonitoringQuestionOption> GetAnswerAsync(OneFromManyMonitoringQuestion question)
        {
            Questions.OneFromManyMonitoringQuestionOption answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption manualAnswer =
                    _historicalMonitoringProduct.GetAnswer(question.BlOneFromManyMonitoringQuestion);

                if (manualAnswer != null)
                {
                    answer = new Questions.OneFromManyMonitoringQuestionOption(manualAnswer);
                }
                else
                {
                    BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption digitalManualAnswer =
                        _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlOneFromManyMonitoringQuestion);

                    if (digitalManualAnswer != null)
                    {
                        answer = new Questions.OneFromManyMonitoringQuestionOption(digitalManualAnswer);
                    }
                }
            });

            return answer;
        }
        public async Task<string> GetAnswerAsync(TextMonitoringQuestion question)
        {
            string answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                string manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlTextMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlTextMonitoringQuestion);
            });

            return answer;
        }
        public async Task<bool?> GetAnswerAsync(DistributionMonitoringQuestion question)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                bool? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlDistributionMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlDistributionMonitoringQuestion);
            });
            return answer;
        }
        public async Task<bool?> GetAnswerAsync(ShelfLevelComplianceMonitoringQuestion question)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                bool? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlShelfLevelComplianceMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlShelfLevelComplianceMonitoringQuestion);
            });
            return answer;
        }
        public async Task<decimal?> GetAnswerAsync(PriceMonitoringQuestion question)
        {
            decimal? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                decimal? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlPriceMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlPriceMonitoringQuestion);
            });
            return answer;
        }
        public async Task<bool?> GetAnswerAsync(OutOfStockMonitoringQuestion question)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                bool? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlOutOfStockMonitoringQuestion);

                answer = manualAnswer ?? _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlOutOfStockMonitoringQuestion);
            });
            return answer;
        }
        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                int? manualAnswer = _historicalMonitoringProduct.GetAnswer(question.BlFacingsMonitoringQuestion);

                answer = manualAnswer ??
                         _historicalMonitoringProduct.GetAnswerFromDigitalMerchandising(question.BlFacingsMonitoringQuestion);
            });
            return answer;
        }
        /// <summary>
        /// Linear space reads only the manual answer, with no digital-merchandising fallback,
        /// unlike the other numeric overloads.
        /// </summary>
        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                answer = _historicalMonitoringProduct.GetAnswer(question.BlLinearSpaceMonitoringQuestion);
            });
            return answer;
        }
        /// <summary>
        /// Reports whether the action of the given check column is marked for this product, using
        /// the column's business-layer action column.
        /// </summary>
        public async Task<bool> GetAnswerAsync(CheckProductActionColumn checkProductActionColumn)
        {
            bool answer = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                answer = _historicalMonitoringProduct.GetMarkedAction(checkProductActionColumn.BlActionColumn);
            });
            return answer;
        }
        /// <summary>
        /// Gives this product's answer inside another HistoricalMonitoringAnswer, with the same
        /// manual-then-digital order applied to the product found there. It returns null when the
        /// product is absent there or when neither value exists.
        /// </summary>
        public async Task<int?> GetHistoricalAnswerAsync(FacingsMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            int? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductCollection historicalMonitoringProducts = historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                historicalMonitoringProducts.LoadItems();

                BusinessLayer.Monitorings.HistoricalMonitoringProduct products =
                    historicalMonitoringProducts.GetMonitoringProduct(_historicalMonitoringProduct.ProductInternalId);

                if (products != null)
                {
                    int? _answer = products.GetAnswer(question.BlFacingsMonitoringQuestion);

                    answer = _answer ?? products.GetAnswerFromDigitalMerchandising(question.BlFacingsMonitoringQuestion);
                }
            });

            return answer;
        }
        /// <summary>
        /// Out-of-stock version of the earlier-answer lookup above, with identical loading and null
        /// handling.
        /// </summary>
        public async Task<bool?> GetHistoricalAnswerAsync(OutOfStockMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductCollection historicalMonitoringProducts = historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                historicalMonitoringProducts.LoadItems();

                BusinessLayer.Monitorings.HistoricalMonitoringProduct products =
                    historicalMonitoringProducts.GetMonitoringProduct(_historicalMonitoringProduct.ProductInternalId);

                if (products != null)
                {
                    bool? _answer = products.GetAnswer(question.BlOutOfStockMonitoringQuestion);

                    answer = _answer ?? products.GetAnswerFromDigitalMerchandising(question.BlOutOfStockMonitoringQuestion);
                }
            });

            return answer;
        }
        /// <summary>
        /// Distribution version of the earlier-answer lookup, with identical loading and null
        /// handling.
        /// </summary>
        public async Task<bool?> GetHistoricalAnswerAsync(DistributionMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            bool? answer = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductCollection historicalMonitoringProducts = historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                historicalMonitoringProducts.LoadItems();

                BusinessLayer.Monitorings.HistoricalMonitoringProduct products =
                    historicalMonitoringProducts.GetMonitoringProduct(_historicalMonitoringProduct.ProductInternalId);

                if (products != null)
                {
                    bool? _answer = products.GetAnswer(question.BlDistributionMonitoringQuestion);

                    answer = _answer ?? products.GetAnswerFromDigitalMerchandising(question.BlDistributionMonitoringQuestion);
                }
            });

            return answer;
        }
        /// <summary>
        /// Returns current facings minus earlier facings, counting a missing value as 0. Example: 5
        /// now and 3 earlier give 2; no current answer and 4 earlier give 0 - 4 = -4.
        /// </summary>
        public async Task<int> GetAnswerTrendAsync(FacingsMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            int? answer = await GetAnswerAsync(question);
            int? historicalAnswer = await GetHistoricalAnswerAsync(question, historicalMonitoringAnswer);

            return (answer ?? 0) - (historicalAnswer ?? 0);
        }
        /// <summary>
        /// Booleans go through BoolAnswerToInt (true is 1, false is -1), and null counts as 0
        /// before subtracting. Example: true now and false earlier give 1 - (-1) = 2; no current
        /// answer and true earlier give 0 - 1 = -1; equal answers give 0.
        /// </summary>
        public async Task<int> GetAnswerTrendAsync(DistributionMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            bool? answer = await GetAnswerAsync(question);
            bool? historicalAnswer = await GetHistoricalAnswerAsync(question, historicalMonitoringAnswer);

            return (answer != null ? BoolAnswerToInt(answer.Value) : 0) - (historicalAnswer != null ? BoolAnswerToInt(historicalAnswer.Value) : 0);
        }
        /// <summary>
        /// Same arithmetic as the distribution trend, applied to out-of-stock answers, so the
        /// result is always one of -2, -1, 0, 1 or 2.
        /// </summary>
        public async Task<int> GetAnswerTrendAsync(OutOfStockMonitoringQuestion question, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            bool? answer = await GetAnswerAsync(question);
            bool? historicalAnswer = await GetHistoricalAnswerAsync(question, historicalMonitoringAnswer);

            return (answer != null ? BoolAnswerToInt(answer.Value) : 0) - (historicalAnswer != null ? BoolAnswerToInt(historicalAnswer.Value) : 0);
        }     
        /// <summary>
        /// Forwards to the owning answer; this product plays no part in which columns come back.
        /// </summary>
        public async Task<CollectionPresenter<AdditionalColumn>> GetQuestionAdditionalColumnsAsync(MonitoringQuestion monitoringQuestion)
        {
            return await _monitoringAnswer.GetQuestionAdditionalColumnsAsync(monitoringQuestion);
        }

        /// <summary>
        /// Takes the owning answer's product list configuration and asks it for the flags that
        /// apply to this product in the current culture. The flags are copied into a list for the
        /// presenter. Nothing here runs through CustomTaskScheduler directly.
        /// </summary>
        public async Task<CollectionPresenter<MonitoringProductFlag>> GetAvailableFlagsAsync()
        {
            return new CollectionPresenter<MonitoringProductFlag>(
                (await (await _monitoringAnswer.GetProductListConfigurationAsync()).GetProductFlagsAsync(this, CurrentCulture.Instance.Get())).ToList()
            );
        }

        /// <summary>
        /// Maps the business enum onto the application enum member by member. A business value
        /// other than the three handled cases leaves the result at None.
        /// </summary>
        public async Task<MonitoringProductAssortmentStatus> GetProductAssortmentStatusAsync()
        {
            MonitoringProductAssortmentStatus answer = MonitoringProductAssortmentStatus.None;

            await CustomTaskScheduler.Schedule(() =>
            {
                switch (_historicalMonitoringProduct.GetProductAssortmentStatus())
                {
                    case BusinessLayer.Monitorings.MonitoringProductAssortmentStatus.None:
                        answer = MonitoringProductAssortmentStatus.None;
                        break;
                    case BusinessLayer.Monitorings.MonitoringProductAssortmentStatus.Added:
                        answer = MonitoringProductAssortmentStatus.Added;
                        break;
                    case BusinessLayer.Monitorings.MonitoringProductAssortmentStatus.Removed:
                        answer = MonitoringProductAssortmentStatus.Removed;
                        break;
                }
            });

            return answer;
        }

        /// <summary>
        /// Maps false to -1 rather than 0, so a change between false and true counts as 2 in the
        /// trends, and a missing answer (0) sits between the two.
        /// </summary>
        private int BoolAnswerToInt(bool answer)
        {
            return answer ? 1 : -1;
        }
    }
}
