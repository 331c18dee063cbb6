/*
 * Two plain data holders: ZdrojXml describes one source XML record, and SendResult gathers
 * everything known about one send attempt, including the source record, validation outcomes for
 * input and output, collected messages, override changes and the Kurier API result. SendResult's
 * constructor creates all five lists. Their setters are private, so callers fill the same
 * instances with Add rather than replacing them. p_Zmenene is computed from p_Zmeny on every read.
 */
using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Flow {

    /// <summary>
    /// Property bag with no logic; every field defaults to null, zero or false until a caller sets
    /// it.
    /// </summary>
    public class ZdrojXml {
        public string p_Protokol { get; set; }
        public string p_ProtokolKod { get; set; }
        public int p_AbsEntry { get; set; }
        public string p_ActType { get; set; }
        public string p_ActStatus { get; set; }
        public string p_EDocNum { get; set; }
        public int p_LogNum { get; set; }
        public string p_Format { get; set; }
        public string p_FormatNazov { get; set; }
        public string p_FormatVerzia { get; set; }
        public string p_Subor { get; set; }
        /// <summary>
        /// Nullable, so a record without a date keeps null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? p_Datum { get; set; }
        public int p_PocetGenerovani { get; set; }
    }

    public class SendResult {

        /// <summary>
        /// The lists must exist before any caller adds to them; p_Zmenene reads p_Zmeny.Count and
        /// would throw if that list were null.
        /// </summary>
        public SendResult() {
            p_Varovania = new List<string>();
            p_Zmeny = new List<OverrideChange>();
            p_Nalezy = new List<string>();
            p_VstupNalezy = new List<string>();
            p_Casy = new List<string[]>();
        }

        public ZdrojXml p_Zdroj { get; set; }
        public bool p_Odoslane { get; set; }
        public string p_XmlIoCode { get; set; }
        public string p_StatusPostara { get; set; }
        public string p_IdDokladu { get; set; }
        public string p_ErrorCode { get; set; }
        public string p_ErrorMsg { get; set; }
        public string p_CestaVstup { get; set; }
        public string p_CestaVystup { get; set; }
        /// <summary>
        /// Each entry is a string array whose length and meaning are not checked here.
        /// </summary>
        public IList<string[]> p_Casy { get; private set; }
        public string p_VygenerovaneXml { get; set; }
        public bool p_XmlPrevzate { get; set; }
        public IList<OverrideChange> p_Zmeny { get; private set; }
        public IList<string> p_Varovania { get; private set; }
        public string p_Sady { get; set; }
        public string p_Identifikatory { get; set; }
        public IList<string> p_Nalezy { get; private set; }
        /// <summary>
        /// Set independently of p_Nalezy; nothing here keeps this count equal to that list's
        /// length.
        /// </summary>
        public int p_PocetChyb { get; set; }
        public int p_PocetVarovani { get; set; }
        public bool p_VstupValidovany { get; set; }
        public bool p_VstupPlatny { get; set; }
        public int p_VstupPocetChyb { get; set; }
        public int p_VstupPocetVarovani { get; set; }
        public IList<string> p_VstupNalezy { get; private set; }
        public string p_ValidatorScenar { get; set; }
        public bool p_Validovany { get; set; }
        public bool p_Platny { get; set; }
        public string p_Raw { get; set; }
        public KurierApiResult p_Kurier { get; set; }
        /// <summary>Nastavi callback p_PredValidaciou, ked do ECM2/ECM3 nic nezapisal.</summary>
        public bool p_EcmNezapisane { get; set; }
        /// <summary>Pocet riadkov pred a po kumulacii (KumulaciaVysledok.p_Pred/p_Po).</summary>
        public int p_KumulPred { get; set; }
        /// <summary>
        /// Like p_KumulPred, stays 0 when no cumulation result was copied in.
        /// </summary>
        public int p_KumulPo { get; set; }
        /// <summary>
        /// An empty p_Zmeny gives false, and one added change gives true.
        /// </summary>
        public bool p_Zmenene { get { return p_Zmeny.Count > 0; } }
    }


}
