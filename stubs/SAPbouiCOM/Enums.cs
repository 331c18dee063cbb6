// Stand-in of the ERP client's UI API (SAPbouiCOM): the enumerations the project uses, with the
// numeric values of the vendor's SDK help where they are known (the code casts some of them): the
// values the code names, and every value of those a form XML gives by number.
namespace SAPbouiCOM
{
    public enum BoEventTypes
    {
        et_ALL_EVENTS = 0, et_ITEM_PRESSED = 1, et_COMBO_SELECT = 5, et_CLICK = 6, et_DOUBLE_CLICK = 7,
        et_MATRIX_LINK_PRESSED = 8, et_VALIDATE = 10, et_FORM_LOAD = 16, et_FORM_UNLOAD = 17, et_FORM_CLOSE = 20,
        et_FORM_RESIZE = 21, et_CHOOSE_FROM_LIST = 27, et_RIGHT_CLICK = 28, et_MENU_CLICK = 32, et_GRID_SORT = 38
    }

    public enum BoAppEventTypes { aet_LanguageChanged = 3 }

    public enum BoFormMode { fm_FIND_MODE = 0, fm_OK_MODE = 1, fm_UPDATE_MODE = 2, fm_ADD_MODE = 3, fm_VIEW_MODE = 4, fm_PRINT_MODE = 5, fm_EDIT_MODE = 6 }

    public enum BoFormItemTypes
    {
        it_BUTTON = 4, it_STATIC = 8, it_EDIT = 16, it_FOLDER = 99, it_RECTANGLE = 100, it_ACTIVE_X = 102,
        it_PANE_COMBO_BOX = 104, it_COMBO_BOX = 113, it_LINKED_BUTTON = 116, it_PICTURE = 117, it_EXTEDIT = 118,
        it_CHECK_BOX = 121, it_OPTION_BUTTON = 122, it_MATRIX = 127, it_GRID = 128, it_BUTTON_COMBO = 129
    }

    public enum BoFormBorderStyle { fbs_Fixed = 0, fbs_Sizable = 1 }

    public enum BoMessageTime { bmt_Short = 5, bmt_Medium = 20, bmt_Long = 50 }

    public enum BoStatusBarMessageType { smt_Warning = 1, smt_Error = 2, smt_Success = 3 }

    public enum BoMenuType { mt_STRING = 1, mt_POPUP = 2, mt_SEPERATOR = 3 }

    public enum BoCreatableObjectType
    {
        cot_FormCreationParams = 0, cot_MenuCreationParams = 1, cot_ChooseFromListCreationParams = 2, cot_Conditions = 3
    }

    public enum BoDataType
    {
        dt_LONG_NUMBER = 0, dt_SHORT_NUMBER = 1, dt_QUANTITY = 2, dt_PRICE = 3, dt_RATE = 4, dt_MEASURE = 5,
        dt_SUM = 6, dt_PERCENT = 7, dt_LONG_TEXT = 8, dt_SHORT_TEXT = 9, dt_DATE = 10
    }

    public enum BoFieldsType
    {
        ft_NotDefined = 0, ft_AlphaNumeric = 1, ft_Integer = 2, ft_Text = 3, ft_Date = 4, ft_Float = 5,
        ft_ShortNumber = 6, ft_Quantity = 7, ft_Price = 8, ft_Rate = 9, ft_Measure = 10, ft_Sum = 11, ft_Percent = 12
    }

    public enum BoSearchKey { psk_Index = 0, psk_ByValue = 1, psk_ByDescription = 2 }

    public enum BoExpandType { et_ValueOnly = 0, et_DescriptionOnly = 1 }

    public enum BoCellClickType { ct_Regular = 1, ct_Double = 2, ct_Linked = 4 }

    public enum BoOrderType { ot_SelectionOrder = 0, ot_RowOrder = 1 }

    public enum BoMatrixSelect { ms_None = 0, ms_Single = 1, ms_Auto = 2, ms_NotSupported = 3 }

    public enum BoGridColumnType { gct_EditText = 16, gct_ComboBox = 113, gct_CheckBox = 121 }

    public enum BoConditionOperation { co_EQUAL = 1, co_NOT_NULL = 14 }

    /// <summary>Object types of the client's own forms; the code also casts any ObjType number into it.</summary>
    public enum BoFormObjectEnum
    {
        fo_BusinessPartner = 2, fo_PurchaseInvoice = 18, fo_PurchaseInvoiceCreditMemo = 19, fo_GoodsReceiptPO = 20,
        fo_GoodsReturns = 21, fo_PurchaseOrder = 22
    }
}
