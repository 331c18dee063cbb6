using System;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
	/// <summary>
	/// Najjednoduchsia verzia ISapCompanyProvider, drzi jedno pripojenie na Company.
	/// </summary>
	public class SingleCompanyProvider : ISapCompanyProvider
	{
		private readonly Company _company;

		/// <summary>
		/// Konstruktor s pripojenou Company
		/// </summary>
		/// <param name="a_company"></param>
		public SingleCompanyProvider(Company a_company)
		{
			if(a_company == null)
			{
				throw new ArgumentNullException("a_company");
			}

			_company = a_company;
		}

		/// <summary>
		/// Prazdny nazov databazy znamena drzanu Company, iny nazov databazy vyvola vynimku
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <returns></returns>
		public Company m_GetCompany(string a_sCompanyDb)
		{
			// Null or empty means the held Company. Any other name must match its CompanyDB,
			// ignoring case, or this throws.
			if(!String.IsNullOrEmpty(a_sCompanyDb)
				&& !String.Equals(a_sCompanyDb, _company.CompanyDB, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("SingleCompanyProvider drzi pripojenie na '"
					+ _company.CompanyDB + "', ziadana bola databaza '" + a_sCompanyDb + "'.");
			}

			return _company;
		}
	}
}
