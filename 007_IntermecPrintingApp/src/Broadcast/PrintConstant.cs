/*
 * Shared string keys for the print service's intents. PARAMETER_ and STATE_ constants name intent
 * extras, and ACTION_ constants name intent actions. Callers use the same action strings when
 * passing an action to PrintBroadcastAction.Send.
 */
namespace IntermecPrintingApp.Broadcast;

public class PrintConstant
{
    public const string PARAMETER_CULTURE_EXTRAS_KEY = "parameter_culture";
    public const string PARAMETER_NAME_EXTRAS_KEY = "parameter_name";
    public const string PARAMETER_VALUE_EXTRAS_KEY = "parameter_value";
    public const string PARAMETER_PRINTER_MAC_ADDRESS_EXTRAS_KEY = "parameter_printer_mac_address";
    public const string PARAMETER_PATH_TO_DATABASE_EXTRAS_KEY = "parameter_path_to_database";
    public const string PARAMETER_PATH_TO_PDF_FILE = "parameter_path_to_pdf_file";
    public const string PARAMETER_PATH_TO_XLS_REPORT = "parameter_path_to_xls_report";
    public const string PARAMETER_PATH_TO_TEMPLATE_EXCEL_FILE = "parameter_path_to_template_excel_file";
    public const string PARAMETER_PATH_TO_BINARY_FILES_FOLDER = "parameter_path_to_binary_files_folder";
    /// <summary>
    /// STATE_EXTRAS_KEY and STATE_EXTRAS_MESSAGE are the two extras that PrintBroadcastAction.Send
    /// fills on every broadcast it sends.
    /// </summary>
    public const string STATE_EXTRAS_KEY = "state_extras_key";
    public const string STATE_EXTRAS_MESSAGE = "state_extras_message";
    public const string PARAMETER_NOTIFICATION_DESCRIPTION = "parameter_notification_description";

    public const string PARAMETER_SELECT_FOR_NUMBER_TO_WORD_SCRIPT =
        "parameter_select_for_number_to_word_script";

    public const string ACTION_PRINT_TO_PDF = "action_print_to_pdf";
    public const string ACTION_PRINT_TO_PRINTER = "action_print_to_printer";
    public const string ACTION_PRINT_TO_ZEBRA_PRINTER = "action_print_to_zebra_printer";
    public const string ACTION_PRINT_COLD_START = "action_print_cold_start";
    public const string ACTION_GENERATE_XLS_REPORT = "action_generate_xls_report";
    public const string ACTION_STOP_PRINT_SERVICE = "action_stop_print_service";
    /// <summary>
    /// This constant sits among the actions, but it is named like the PARAMETER_ extra keys.
    /// </summary>
    public const string PARAMETER_ACCESS_KEY = "parameter_access_key";
}
