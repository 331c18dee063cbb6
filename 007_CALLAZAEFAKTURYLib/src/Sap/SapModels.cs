/*
 * Plain property holders for one EDOC_ENTRY status row and one EDOC_LOG entry of an electronic
 * document, with enum-typed status, type and generation fields. They carry no logic or validation.
 */
using System;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    /// <summary>Model zaznamu EDOC_ENTRY (stav e-dokladu).</summary>
    public class EDocEntry
    {
        public int p_ActionId { get; set; }
        public string p_Protocol { get; set; }
        public EDocEntryType p_Type { get; set; }
        public string p_SourceType { get; set; }
        public int p_SourceObject { get; set; }
        public EDocStatus p_Status { get; set; }
        public string p_Message { get; set; }
        public string p_ObjectId { get; set; }
        public string p_AssignedId { get; set; }
        public EDocGenerationType p_GenerationType { get; set; }
        public bool p_IsRemoved { get; set; }
        public bool p_IsCanceled { get; set; }
    }

    /// <summary>Model zaznamu EDOC_LOG (log e-dokladu).</summary>
    public class EDocLog
    {
        /// <summary>
        /// Carries the same kind of action id as EDocEntry.p_ActionId, alongside its own p_LogId.
        /// </summary>
        public int p_ActionId { get; set; }
        public int p_LogId { get; set; }
        public EDocLogType p_Type { get; set; }
        public string p_Message { get; set; }
        public string p_Data { get; set; }
        public DateTime p_LogDate { get; set; }
    }

}
