/*
 * Adapts business-layer print requests to the application-layer infrastructure print engine. Print
 * converts the template to its application-layer counterpart by type, converts the export type and
 * parameters, and reads the printing connection string from the session singleton at each call. It
 * then hands all of these to the wrapped engine and returns its bytes unchanged.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using PrintTemplateType = Ixritec.BusinessLayer.PrintTemplates.PrintTemplateType;

namespace Ixritec.ApplicationLayer.Core
{
    internal class PrintEngine : IPrintEngine
    {
        /// <summary>
        /// Infrastructure engine that does the rendering; set once in the constructor and used for
        /// every Print call.
        /// </summary>
        private readonly Infrastructure.Printing.IPrintEngine _printEngine;

        internal PrintEngine(Infrastructure.Printing.IPrintEngine printEngine)
        {
            _printEngine = printEngine;
        }

        public byte[] Print(BusinessLayer.PrintTemplates.PrintTemplate printTemplate, PrintEngineExportType printEngineExportType, IEnumerable<PrintEngineParameter> parameters)
        {
            // The export type is converted by a plain numeric enum cast, so it depends on both
            // enums sharing underlying values. A value with no match in the target enum passes
            // through unnamed rather than failing here. The template and parameters are converted
            // before the engine is called, so an unsupported template type throws before any
            // printing starts.
            return _printEngine.Print(ApplicationSessionContext.Instance.BusinessLayerStateAlWrapper.PrintingConnectionString, CreatePrintTemplate(printTemplate), (Infrastructure.Printing.PrintEngineExportType)printEngineExportType,
                ToAlParameters(parameters));
        }

        /// <summary>
        /// Wraps each business-layer parameter in an application-layer parameter, keeping input
        /// order.
        /// </summary>
        private IEnumerable<global::Ixritec.ApplicationLayer.Infrastructure.Printing.PrintEngineParameter> ToAlParameters(
            IEnumerable<BusinessLayer.Infrastructure.Printing.PrintEngineParameter> parameters)
        {
            // The list is filled eagerly, so the input sequence is enumerated exactly once, before
            // the engine runs. An empty input gives an empty list.
            List<global::Ixritec.ApplicationLayer.Infrastructure.Printing.PrintEngineParameter> list = new List<Infrastructure.Printing.PrintEngineParameter>();
            foreach (PrintEngineParameter parameter in parameters)
                list.Add(new Infrastructure.Printing.PrintEngineParameter(parameter));
            return list;
        }

        /// <summary>
        /// Chooses the application-layer wrapper by the template's Type value, then downcasts to
        /// the matching business-layer subclass. If Type disagrees with the object's runtime class,
        /// the cast throws InvalidCastException. A type with no branch throws NotSupportedException
        /// carrying the type's name.
        /// </summary>
        private global::Ixritec.ApplicationLayer.PrintTemplates.PrintTemplate CreatePrintTemplate(BusinessLayer.PrintTemplates.PrintTemplate printTemplate)
        {
            global::Ixritec.ApplicationLayer.PrintTemplates.PrintTemplate template;

            // Each branch pairs one Type value with one wrapper class, so a new template type
            // needs its own branch here or it falls through to the exception.
            if (printTemplate.Type == PrintTemplateType.Order)
                template = new OrderPrintTemplate((BusinessLayer.PrintTemplates.OrderPrintTemplate) printTemplate);
            else if (printTemplate.Type == PrintTemplateType.Payment)
                template = new PaymentPrintTemplate((BusinessLayer.PrintTemplates.PaymentPrintTemplate)printTemplate);
            else if (printTemplate.Type == PrintTemplateType.BookingSheetSuggested)
                template = new BookingSheetSuggestedPrintTemplate((BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate)printTemplate);
            else if (printTemplate.Type == PrintTemplateType.BookingSheetOfficial)
                template = new BookingSheetOfficialPrintTemplate((BusinessLayer.PrintTemplates.BookingSheetOfficialPrintTemplate)printTemplate);
            else if (printTemplate.Type == PrintTemplateType.Compensation)
                template = new CompensationPrintTemplate((BusinessLayer.PrintTemplates.CompensationPrintTemplate) printTemplate);
            else if(printTemplate.Type == PrintTemplateType.Monitoring)
                template = new MonitoringPrintTemplate((BusinessLayer.PrintTemplates.MonitoringPrintTemplate) printTemplate);
            else if(printTemplate.Type == PrintTemplateType.ReceivablePayment)
                template = new ReceivablePaymentPrintTemplate((BusinessLayer.PrintTemplates.ReceivablePaymentPrintTemplate) printTemplate);
            else if(printTemplate.Type == PrintTemplateType.PosMaterialMovementTake)
                template = new PosMaterialMovementTakePrintTemplate((BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate) printTemplate);
            else if(printTemplate.Type == PrintTemplateType.PosMaterialMovementGive)
                template = new PosMaterialMovementGivePrintTemplate((BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate) printTemplate);
            else if(printTemplate.Type == PrintTemplateType.PosAudit)
                template = new PosAuditPrintTemplate((BusinessLayer.PrintTemplates.PosAuditPrintTemplate) printTemplate);
            else if (printTemplate.Type == PrintTemplateType.ActivitiesList)
                template = new ActivitiesListPrintTemplate((BusinessLayer.PrintTemplates.ActivitiesListPrintTemplate) printTemplate);
            else if (printTemplate.Type == PrintTemplateType.CustomerExtendedSummary)
                template = new CustomerExtendedSummaryPrintTemplate((BusinessLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate) printTemplate);
            else if (printTemplate.Type == PrintTemplateType.Recommendation)
                template = new RecommendationPrintTemplate((BusinessLayer.PrintTemplates.RecommendationPrintTemplate) printTemplate);
            else
                throw new NotSupportedException(printTemplate.Type.ToString());

            // Reached only when a branch assigned the template, since the final else throws.
            return template;
        }
    }
}
