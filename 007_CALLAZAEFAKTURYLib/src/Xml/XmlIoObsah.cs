/*
 * Plain property bag with no logic: callers set and read string codes, two integer document
 * numbers, a bool flag, two paths and two XML strings.
 */
namespace CALLAZA.EFAKTURY.Lib.Xml
{
    public class XmlIoObsah
    {
        public string p_Code { get; set; }
        public string p_Smer { get; set; }
        public string p_ObjType { get; set; }
        public int p_DocEntry { get; set; }
        public int p_DocNum { get; set; }
        public bool p_Orezane { get; set; }
        public string p_CestaIn { get; set; }
        public string p_CestaOut { get; set; }
        public string p_XmlIn { get; set; }
        public string p_XmlOut { get; set; }
    }
}
