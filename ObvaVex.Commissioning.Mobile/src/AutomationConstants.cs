/*
 * Defines the string identifiers given to view elements so automated UI tests can find them, with
 * every value identical to its field name. These are static fields rather than constants, so they
 * can be reassigned at runtime, and callers always read the current value. Related IDs share a
 * prefix by area: dialogs, alarm entries, connections, variables, bottom-bar tabs, list elements,
 * log charts, WELSALIA fields, parameter editors and menus. When adding an ID, keep the value equal
 * to the name so tests and views continue to agree.
 */
namespace ObvaVex.Commissioning.Mobile
{
    public static class AutomationConstants
    {
        public static string ID_ChooseConnection = "ID_ChooseConnection";
        public static string ID_CREATE_CONFIG = "ID_CREATE_CONFIG";
        public static string ID_ALM_DIALOG_CODE = "ID_ALM_DIALOG_CODE";
        public static string ID_ALM_DIALOG_DESC = "ID_ALM_DIALOG_DESC";
        public static string ID_ALM_DIALOG_START_VAL = "ID_ALM_DIALOG_START_VAL";
        public static string ID_ALM_DIALOG_STOP_VAL = "ID_ALM_DIALOG_STOP_VAL";
        /// <summary>
        /// Dialog parts are named generically, with no per-dialog suffix, so the same ID can appear
        /// in different dialogs and a test has to tell them apart by content.
        /// </summary>
        public static string ID_DIALOG = "ID_DIALOG";
        public static string ID_DIALOG_BUTTON_POSITIVE = "ID_DIALOG_BUTTON_POSITIVE";
        public static string ID_DIALOG_BUTTON_NEGATIVE = "ID_DIALOG_BUTTON_NEGATIVE";
        public static string ID_DIALOG_ENTRY= "ID_DIALOG_ENTRY";
        public static string ID_DIALOG_PROGRESS_BAR = "ID_DIALOG_PROGRESS_BAR";

        public static string ID_MASTER_PAGE_ITEM = "ID_MASTER_PAGE_ITEM";
        public static string ID_CUSTOM_INPUT_DIALOG_SWITCH = "ID_CUSTOM_INPUT_DIALOG_SWITCH";

        /// <summary>
        /// List element IDs name a row template rather than one row, so every row of a list can
        /// carry the same ID.
        /// </summary>
        public static string ID_ALM_ACTIVE_LIST_ELEMENT = "ID_ALM_ACTIVE_LIST_ELEMENT";
        public static string ID_ALM_HISTORY_LIST_ELEMENT="ID_ALM_HISTORY_LIST_ELEMENT";
        public static string ID_CONN_LIST_ELEMENT="ID_CONN_LIST_ELEMENT";

        public static string ID_LIST_VARIABLES = "ID_LIST_VARIABLES";
        public static string ID_ENTRY_SEARCH = "ID_ENTRY_SEARCH";
        public static string ID_VARIABLE_VALUE = "ID_VARIABLE_VALUE";

        public static string ID_BUTTON_CATEGORIES = "ID_BUTTON_CATEGORIES";
        public static string ID_CONFIGURATION_MENU = "ID_CONFIGURATION_MENU";


        /// <summary>
        /// Tab IDs follow ID_BOTTOMBAR_TAB_&lt;section&gt;_&lt;tab&gt;; for example, ALM_ACTIVE and
        /// ALM_HISTORY are two tabs of one ALM section. Keep that pattern for new tabs.
        /// </summary>
        public static string ID_BOTTOMBAR_TAB_ALM_ACTIVE = "ID_BOTTOMBAR_TAB_ALM_ACTIVE";
        /// <summary>
        /// This is the only tab with a separate _LABEL ID, which lets a test reach the tab's text
        /// apart from the tab itself.
        /// </summary>
        public static string ID_BOTTOMBAR_TAB_ALM_ACTIVE_LABEL = "ID_BOTTOMBAR_TAB_ALM_ACTIVE_LABEL";
        public static string ID_BOTTOMBAR_TAB_ALM_HISTORY = "ID_BOTTOMBAR_TAB_ALM_HISTORY";
        
        public static string ID_BOTTOMBAR_TAB_CONF_CLONE = "ID_BOTTOMBAR_TAB_CONF_CLONE";
        public static string ID_BOTTOMBAR_TAB_CONF_PERSONAL = "ID_BOTTOMBAR_TAB_CONF_PERSONAL";
        public static string ID_BOTTOMBAR_TAB_CONF_FACTORY = "ID_BOTTOMBAR_TAB_CONF_FACTORY";
        
        /// <summary>
        /// One tab per connection kind, named like the NfcSupport, BleSupport, RemoteSupport and
        /// WifiSupport switches in ApplicationConstants.
        /// </summary>
        public static string ID_BOTTOMBAR_TAB_CONN_NFC = "ID_BOTTOMBAR_TAB_CONN_NFC";
        public static string ID_BOTTOMBAR_TAB_CONN_BLE = "ID_BOTTOMBAR_TAB_CONN_BLE";
        public static string ID_BOTTOMBAR_TAB_CONN_REMOTE = "ID_BOTTOMBAR_TAB_CONN_REMOTE";
        public static string ID_BOTTOMBAR_TAB_CONN_WIFI = "ID_BOTTOMBAR_TAB_CONN_WIFI";
        
        public static string ID_BOTTOMBAR_TAB_DATA_LIVE = "ID_BOTTOMBAR_TAB_DATA_LIVE";
        public static string ID_BOTTOMBAR_TAB_DATA_LOGS = "ID_BOTTOMBAR_TAB_DATA_LOGS";
        public static string ID_BOTTOMBAR_TAB_DATA_EVENTS = "ID_BOTTOMBAR_TAB_DATA_EVENTS";

        public static string ID_BOTTOMBAR_TAB_INFO_APP = "ID_BOTTOMBAR_TAB_INFO_APP";
        public static string ID_BOTTOMBAR_TAB_INFO_DEV = "ID_BOTTOMBAR_TAB_INFO_DEV";

        public static string ID_BOTTOMBAR_TAB_SET_APP = "ID_BOTTOMBAR_TAB_SET_APP";
        public static string ID_BOTTOMBAR_TAB_SET_DEV = "ID_BOTTOMBAR_TAB_SET_DEV";
        
        public static string ID_NFC_ANIMATION = "ID_NFC_ANIMATION";
        
        public static string ID_INFO_LIST_ELEMENT = "ID_INFO_LIST_ELEMENT";
        public static string ID_SET_LIST_ELEMENT = "ID_SET_LIST_ELEMENT";
        public static string ID_VAR_LIST_ELEMENT = "ID_VAR_LIST_ELEMENT";
        public static string ID_CONF_LIST_ELEMENT = "ID_CONF_LIST_ELEMENT";
        public static string ID_LIST_BLE_DEVICES = "ID_LIST_BLE_DEVICES";
        public static string ID_LOG_SETTINGS_LIST_ELEMENT = "ID_LOG_SETTINGS_LIST_ELEMENT";
        public static string ID_LOG_SETTINGS_SWITCH = "ID_LOG_SETTINGS_SWITCH";
        
        /// <summary>
        /// The live and logged charts get separate IDs, so a test can tell which chart is on
        /// screen.
        /// </summary>
        public static string ID_LOG_CHART_LIVE = "ID_LOG_CHART_LIVE";
        public static string ID_LOG_CHART_LOG = "ID_LOG_CHART_LOG";

        public static string ID_LOG_EVENT_LIST_ELEMENT = "ID_LOG_EVENT_LIST_ELEMENT";
        public static string ID_MANUALS_LIST_ELEMENT = "ID_MANUALS_LIST_ELEMENT";

        /// <summary>
        /// A button plus tenant, user and password entries, all grouped under the WELSALIA prefix.
        /// </summary>
        public static string ID_WELSALIA_BUTTON = "ID_WELSALIA_BUTTON";
        public static string ID_WELSALIA_TENANT = "ID_WELSALIA_TENANT";
        public static string ID_WELSALIA_USER = "ID_WELSALIA_USER";
        public static string ID_WELSALIA_PASSWORD = "ID_WELSALIA_PASSWORD";

        public static string ID_CATEGORY_LIST_ELEMENT = "ID_CATEGORY_LIST_ELEMENT";

        public static string ID_CATEGORY_SWITCH = "ID_CATEGORY_SWITCH";

        /// <summary>
        /// One ID per editor kind in the parameter dialog, so a test can check which editor a
        /// parameter opened: switch, entry, date, time or read-only.
        /// </summary>
        public static string ID_DIALOG_PARAMETER_SWITCH = "ID_DIALOG_PARAMETER_SWITCH";
        public static string ID_DIALOG_PARAMETER_ENTRY = "ID_DIALOG_PARAMETER_ENTRY";
        public static string ID_DIALOG_PARAMETER_DATE = "ID_DIALOG_PARAMETER_DATE";
        public static string ID_DIALOG_PARAMETER_TIME = "ID_DIALOG_PARAMETER_TIME";
        public static string ID_DIALOG_PARAMETER_READ_ONLY = "ID_DIALOG_PARAMETER_READ_ONLY";

        /// <summary>
        /// The toolbar overflow and the menu title, subtitle and list IDs close the set.
        /// </summary>
        public static string ID_TOOLBAR_OVERFLOW = "ID_TOOLBAR_OVERFLOW";

        public static string ID_MENU_TITLE = "ID_MENU_TITLE";
        public static string ID_MENU_SUBTITLE = "ID_MENU_SUBTITLE";
        public static string ID_MENU_LIST = "ID_MENU_LIST";
    }
}
