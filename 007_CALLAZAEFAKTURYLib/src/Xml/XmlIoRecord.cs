/*
 * Mutable record whose only behaviour is the constructor presetting p_Smer to "O" and p_Stav to
 * "N"; every other property starts at its type default, so strings are null and integers are zero.
 */
namespace CALLAZA.EFAKTURY.Lib.Xml
{
    public class XmlIoRecord
    {
        /// <summary>
        /// To use other values, assign p_Smer or p_Stav after construction; an object initializer
        /// also works, because it runs after the constructor body.
        /// </summary>
        public XmlIoRecord()
        {
            p_Smer = "O";
            p_Stav = "N";
        }

        public string p_Code { get; set; }
        public string p_Nazov { get; set; }
        public string p_Smer { get; set; }
        public string p_ObjType { get; set; }
        public int p_DocEntry { get; set; }
        public int p_DocNum { get; set; }
        public string p_CardCode { get; set; }
        public string p_Postman { get; set; }
        public string p_Stav { get; set; }
        public string p_Chyba { get; set; }
        public string p_PathIn { get; set; }
        public string p_PathOut { get; set; }
        public string p_XmlIn { get; set; }
        public string p_XmlOut { get; set; }

        public string p_Sady { get; set; }
        public int p_PocetZmien { get; set; }
        public string p_Zmeny { get; set; }
        public string p_Varovania { get; set; }
        public int p_PocetPriloh { get; set; }
        public int p_PrilohyKb { get; set; }
        public int p_VystupKb { get; set; }
    }
}
