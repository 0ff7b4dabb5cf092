/*
 * Reads a print request's settings from the string extras of an Android intent and checks that the
 * values the requested action needs are present. The constructor fetches each extra once and logs
 * every name and value except the access key. It parses the culture, falling back to en-US when
 * the value is absent or unknown. ValidateParameters checks required values in a fixed order and
 * stops at the first missing one, which it logs and reports through a PrintBroadcastAction with a
 * missing-parameter state.
 */
using Android.Content;
using IntermecPrintingApp.Broadcast;
using System;
using System.Globalization;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Utils
{
    public class IntentParameters
    {
        private readonly AndroidLogger _logger;
        private readonly Intent _intent;
        /// <summary>
        /// Used only to broadcast a missing-parameter error back to the caller.
        /// </summary>
        private PrintBroadcastAction _printBroadcastAction;

        public string PrintTemplatePath { get; }
        public string ResultPdfPath { get; }
        public string XlsReportPath { get; }
        public string DatabasePath { get; }
        public string ParameterName { get; }
        public string ParameterValue { get; }
        public string FilesRepositoryPath { get; }
        public string MacAddress { get; }
        public string PrintTemplatesJavaScripts { get; }
        public string AccessKey { get; }
        public CultureInfo Culture { get; }

        public string IntentAction { get => _intent?.Action; }

        public IntentParameters(Intent intent, AndroidLogger logger, Context context)
        {
            _logger = logger;
            _intent = intent;

            PrintTemplatePath = GetParameterValueFromIntent("parameter_path_to_template_excel_file");
            ResultPdfPath = GetParameterValueFromIntent("parameter_path_to_pdf_file");
            XlsReportPath = GetParameterValueFromIntent("parameter_path_to_xls_report");
            DatabasePath = GetParameterValueFromIntent("parameter_path_to_database");
            ParameterName = GetParameterValueFromIntent("parameter_name");
            ParameterValue = GetParameterValueFromIntent("parameter_value");
            FilesRepositoryPath = GetParameterValueFromIntent("parameter_path_to_binary_files_folder");
            MacAddress = GetParameterValueFromIntent("parameter_printer_mac_address");
            PrintTemplatesJavaScripts = GetParameterValueFromIntent("parameter_select_for_number_to_word_script");
            // The access key is read without logging, so its value stays out of the log.
            AccessKey = GetParameterValueFromIntent("parameter_access_key", logValue: false);
            var culture = GetParameterValueFromIntent("parameter_culture");

            _printBroadcastAction = new PrintBroadcastAction(context);
            try
            {
                // A null culture extra falls back to en-US.
                this.Culture = new CultureInfo(culture ?? "en-US");
            }
            catch (CultureNotFoundException)
            {
                // An unrecognized culture name throws CultureNotFoundException and falls back to
                // en-US as well.
                this.Culture = new CultureInfo("en-US");
            }
        }

        public bool ValidateParameters()
        {
            // Short-circuit && means only the first missing required parameter is logged and
            // broadcast.
            return ValidateParameter(_intent.Action, "parameter_path_to_database", DatabasePath)
                && ValidateParameter(_intent.Action, "parameter_path_to_template_excel_file", PrintTemplatePath)
                && ValidateParameter(_intent.Action, "parameter_printer_mac_address", MacAddress)
                && ValidateParameter(_intent.Action, "parameter_path_to_xls_report", XlsReportPath)
                && ValidateParameter(_intent.Action, "parameter_path_to_pdf_file", ResultPdfPath);
        }

        private string GetParameterValueFromIntent(string parameterName, bool logValue = true)
        {
            // GetStringExtra returns null when the extra is absent.
            var result = _intent.GetStringExtra(parameterName);
            if (logValue)
            {
                _logger.LogNotice("Intent params: {0} = {1}", parameterName, result);
            }

            return result;
        }

        private bool ValidateParameter(string intentAction, string parameterName, string parameterValue)
        {
            var result = !string.IsNullOrEmpty(parameterValue);

            if (!result)
            {
                // && binds tighter than ||, so each line is one name-and-condition pair. Database
                // and template are required only when no XLS report path is given. The MAC address
                // is required only for action_print_to_printer, the report path only for
                // action_generate_xls_report and the PDF path only for action_print_to_pdf.
                if (parameterName == "parameter_path_to_database" && string.IsNullOrEmpty(XlsReportPath) ||
                    parameterName == "parameter_path_to_template_excel_file" && string.IsNullOrEmpty(XlsReportPath) ||
                    parameterName == "parameter_printer_mac_address" && intentAction == "action_print_to_printer" ||
                    parameterName == "parameter_path_to_xls_report" && intentAction == "action_generate_xls_report" ||
                    parameterName == "parameter_path_to_pdf_file" && intentAction == "action_print_to_pdf")
                {
                    _logger.LogNotice("Parameter '{0}' for action '{1}' is empty", parameterName, intentAction);
                    _printBroadcastAction.Send(intentAction, ActionStates.state_error_missing_parameter,
                        $"Parameter '{parameterName}' cannot be empty for action '{intentAction}'");
                }
                else
                {
                    // A missing value that the action does not need counts as valid. For example,
                    // an empty MAC address passes for action_print_to_pdf.
                    result = true;
                }
            }

            return result;
        }
    }
}
