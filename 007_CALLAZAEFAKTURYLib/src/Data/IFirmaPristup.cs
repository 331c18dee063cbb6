/*
 * Contract for running SQL text against a company database, returning an int, a string or
 * string-keyed rows; m_Zacni and m_Skonci(bool) bracket work.
 */
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Data
{
  public interface IFirmaPristup
  {
    int m_Cislo(string a_sSql);
    string m_Text(string a_sSql);

    IList<IDictionary<string, string>> m_Riadky(string a_sSql);
    int m_Prikaz(string a_sSql);
    void m_Zacni();
    void m_Skonci(bool a_bPotvrdit);
    string p_Popis { get; }
  }
}
