/*
 * Builds a tile field for one general info item of the order, chosen by the type passed in as the
 * field id parameter. GetFieldAsync loads the order's general info collection, filtered to that
 * type, inside a delegate handed to CustomTaskScheduler.Schedule, then takes the first match and
 * passes it to GetField. GetField maps each general info type to its own tile field class,
 * carrying the answer and the item's description. If no item matches, the result is an unknown
 * field; an unhandled type throws NotSupportedException.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo;
using _GenInfo = Ixritec.BusinessLayer.GeneralInfo.GenInfo;
using _GenInfoType = Ixritec.BusinessLayer.GeneralInfo.GenInfoType;
#endregion

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    #region Class General Info Tile Field Builder
    internal class GenInfoTileFieldBuilder : OrderTileFieldBuilderBase
    {
        #region Overrides
        public override OrderTileFieldBuilderType Type
        {
            get => OrderTileFieldBuilderType.GenInfo;
        }

        public async override System.Threading.Tasks.Task<OrderTileFieldBase> GetFieldAsync(string fieldIdParameter, IOrderCommonData order)
        {
            // The delegate returns nothing, so its result comes out through this captured
            // variable, which is read once the scheduled work has been awaited.
            OrderTileFieldBase orderField = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                GenInfoCollection genInfoCollection = order.GetOrder().GenInfoCollection;

                GenInfoCollectionFilterBuilder filterBuilder = new GenInfoCollectionFilterBuilder();
                // The filter is built before LoadItems is called with it, so the load uses the
                // general info type taken from fieldIdParameter.
                filterBuilder.FilterOnlyGenInfoWithType(fieldIdParameter);
                genInfoCollection.LoadItems(filterBuilder);

                // When several items match, only the first in collection order is shown; when none
                // match, the unknown field below is used.
                _GenInfo genInfo = genInfoCollection.FirstOrDefault();

                if (genInfo == null)
                {
                    // This return leaves only the delegate, not GetFieldAsync, so the awaited work
                    // finishes normally and this unknown field is what gets returned.
                    orderField = new OrderTileUnknownField(OrderTileUnknownFieldName.GenInfo);
                    return;
                }

                orderField = GetField(genInfo);
            });

            return orderField;
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Casts the item to the subclass its Type names, so Type and the runtime class must agree
        /// or the cast throws InvalidCastException. Every case passes the item's description to the
        /// field.
        /// </summary>
        private OrderTileFieldBase GetField(_GenInfo geninfo)
        {
            OrderTileFieldBase orderField;

            switch(geninfo.Type)
            {
                case _GenInfoType.Text:
                    {
                        var value = ((GenInfoOfTypeText)geninfo).Answer;

                        orderField = new OrderTileTextField(OrderTileTextFieldName.GenInfo, value, geninfo.Description);
                        break;
                    }
                case _GenInfoType.Date:
                    {
                        var value = ((GenInfoOfTypeDate)geninfo).Answer;

                        orderField = new OrderTileDateField(OrderTileDateFieldName.GenInfo, value, geninfo.Description);
                        break;
                    }
                case _GenInfoType.Customer:
                    {
                        var value = ((GenInfoOfTypeCustomer)geninfo).Answer;

                        // Customer and product answers from the business layer are wrapped in
                        // application layer objects. A null answer stays null instead of being
                        // wrapped.
                        var uiValue = value != null ? new ApplicationLayer.Customers.Customer(value) : null;

                        orderField = new OrderTileCustomerInfoField(OrderTileCustomerInfoFieldName.GenInfo, uiValue, geninfo.Description);
                        break;
                    }
                case _GenInfoType.Product:
                    {
                        var value = ((GenInfoOfTypeProduct)geninfo).Answer;

                        var uiValue = value != null ? new ApplicationLayer.Products.Product(value) : null;

                        orderField = new OrderTileProductGenInfoField(uiValue, geninfo.Description);
                        break;
                    }
                case _GenInfoType.Decimal:
                    {
                        var value = ((GenInfoOfTypeDecimal)geninfo).Answer;

                        orderField = new OrderTileDecimalField(OrderTileDecimalFieldName.GenInfo, value, geninfo.Description);
                        break;
                    }
                case _GenInfoType.ManyFromMany:
                    {
                        var answer = (GenInfoOfTypeManyFromMany)geninfo;

                        var listOfGenInfoAnswerOption = new List<ApplicationLayer.GeneralInfo.GenInfoAnswerOption>();

                        // Each selected option is wrapped in order, giving one application layer
                        // option per answer item; when there are no answers, the list is empty.
                        foreach(var answerItem in answer.Answer)
                        {
                            listOfGenInfoAnswerOption.Add(new ApplicationLayer.GeneralInfo.GenInfoAnswerOption(answerItem));
                        }

                        orderField = new OrderTileManyFromManyGenInfoField(listOfGenInfoAnswerOption, geninfo.Description);
                        break;
                    }
                case _GenInfoType.OneFromMany:
                    {
                        var value = ((GenInfoOfTypeOneFromMany)geninfo).Answer;

                        var uiValue = value != null ? new ApplicationLayer.GeneralInfo.GenInfoAnswerOption(value) : null;

                        orderField = new OrderTileOneFromManyGenInfoField(uiValue, geninfo.Description);
                        break;
                    }
                case _GenInfoType.Logical:
                    {
                        var value = ((GenInfoOfTypeLogical)geninfo).Answer;

                        orderField = new OrderTileLogicalGenInfoField(value, geninfo.Description);
                        break;
                    }
                default:
                    // Any type not listed above fails here with an exception instead of producing
                    // a blank field.
                    throw new NotSupportedException($"No supported geninfo type {geninfo.Type}");
            }
            
            return orderField;
        }
        #endregion
    }
    #endregion
}
