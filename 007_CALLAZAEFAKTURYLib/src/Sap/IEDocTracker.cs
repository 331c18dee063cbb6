using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    /// <summary>
    /// Evidencia elektronickych dokladov v SAP (ECM2 akcia, ECM3 log) - implementuje EcmTracker.
    /// </summary>
    public interface IEDocTracker
    {
        /// <summary>Akcia k dokladu podla {protokol, ObjType, DocEntry}, null ak nie je.</summary>
        EDocEntry m_FindByDocument(string a_sCompanyDb, string a_sProtocol, string a_sObjType, int a_iDocEntry);

        EDocEntry m_CreateEntry(string a_sCompanyDb, EDocEntry a_entry);

        void m_DeleteEntry(string a_sCompanyDb, int a_iActionId);

        void m_UpdateStatus(string a_sCompanyDb, int a_iActionId, EDocStatus a_status, string a_sMessage);

        /// <summary>Stav, sprava a uzivatelske polia akcie; vrati pocet nastavenych poli.</summary>
        int m_UpdateStatus(string a_sCompanyDb, int a_iActionId, EDocStatus a_status, string a_sMessage, IDictionary<string, string> a_dicUserFields);

        IList<string> m_GetUserFieldNames(string a_sCompanyDb, int a_iActionId);

        void m_AddLog(string a_sCompanyDb, int a_iActionId, EDocLogType a_logType, string a_sMessage, string a_sData);

        /// <summary>Log s menom exportovaneho suboru; true ak sa subor podarilo zapisat.</summary>
        bool m_AddLogSoSuborom(string a_sCompanyDb, int a_iActionId, EDocLogType a_logType, string a_sMessage, string a_sData, string a_sExportFile);

        IList<EDocLog> m_GetLogs(string a_sCompanyDb, int a_iActionId);
    }
}
