/*
 * Runs a named scenario against a database and returns a KurierApiResult;
 * OrganizationLoggedUser.m_Zisti passes only the scenario name and database.
 */
namespace CALLAZA.EFAKTURY.Lib.Kurier
{
  public interface IKurierApiClient
  {
    string p_AssemblyName { get; }
    string p_CestaDllLog { get; set; }

    KurierApiResult m_Run(string a_sScenarNazov, string a_sDbName, int a_iAbsEntry, string a_sUuid, string a_sAkciaStitok, int a_iPrintFrom, int a_iPrintTo, bool a_bApiTable, bool a_bExpEnd, string a_sObjType, string a_sDocNum);
  }
}
