/*
 * Serves one already connected DI-API Company for every request and refuses requests for any other
 * database.
 */
using System;
using System.Runtime;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    public class SingleCompanyProvider : ISapCompanyProvider
    {
        private readonly SAPbobsCOM.Company _company;

        public SingleCompanyProvider(SAPbobsCOM.Company a_company)
        {
            if (a_company == null)
            {
                throw new ArgumentNullException("a_company");
            }
            _company = a_company;
        }

        public SAPbobsCOM.Company m_GetCompany(string a_sCompanyDb)
        {
            // A null or empty name, or the connected database name in any letter case, returns the
            // held Company; any other name throws InvalidOperationException.
            if (!string.IsNullOrEmpty(a_sCompanyDb)
                && !string.Equals(a_sCompanyDb, _company.CompanyDB, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("SingleCompanyProvider drzi pripojenie na '" + _company.CompanyDB
                    + "', ziadana bola databaza '" + a_sCompanyDb + "'.");
            }
            return _company;
        }
    }
}
