/*
 * Runs SQL text against the SAP company database through DI-API Recordset objects, for scalar
 * number and text reads, plain commands and transactions. Every query goes through m_Dotaz, and
 * each Recordset is released by m_Pusti in a finally block so COM references are not left open.
 * _bNasa lets m_Skonci end only a transaction that this instance began.
 */
using System;
using System.Runtime.InteropServices;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Data
{
	/// <summary>
	/// Pristup k DB SAP pomocou DI-API (Recordset z SAPbobsCOM.Company.GetBusinessObject).
	/// </summary>
	public class DiApiFirmaPristup : IFirmaPristup
	{
		private readonly Company _company;
		/// <summary>
		/// Set only when m_Zacni itself opened the transaction; a transaction already running on
		/// the Company is left to whoever started it.
		/// </summary>
		private bool _bNasa;

		/// <summary>Konstruktor s pripojenou Company</summary>
		public DiApiFirmaPristup(Company a_company)
		{
			if(a_company == null)
			{
				throw new System.ArgumentNullException("a_company");
			}

			_company = a_company;
		}

		/// <summary>Popis sposobu pristupu</summary>
		public string p_Popis
		{
			get
			{
				return "DI-API";
			}
		}

		/// <summary>Cislo zo skalarneho dotazu. Pri NULL vrati 0.</summary>
		public int m_Cislo(string a_sSql)
		{
			Recordset oRs = m_Dotaz(a_sSql);
			try
			{
				// An empty result or a result with no columns yields 0 instead of an error.
				if(oRs.EoF || oRs.Fields.Count == 0)
				{
					return 0;
				}

				object vJedna = oRs.Fields.Item(0).Value;
				return vJedna == null || vJedna == System.DBNull.Value ? 0 : Convert.ToInt32(vJedna, System.Globalization.CultureInfo.InvariantCulture);
			}
			finally
			{
				m_Pusti(oRs);
			}
		}

		/// <summary>Text zo skalarneho dotazu. Pri NULL vrati ''.</summary>
		public string m_Text(string a_sSql)
		{
			Recordset oRs = m_Dotaz(a_sSql);
			try
			{
				if(oRs.EoF || oRs.Fields.Count == 0)
				{
					return "";
				}

				object vJedna = oRs.Fields.Item(0).Value;
				return vJedna == null || vJedna == System.DBNull.Value ? "" : Convert.ToString(vJedna).Trim();
			}
			finally
			{
				m_Pusti(oRs);
			}
		}

		public int m_Prikaz(string a_sSql)
		{
			Recordset oRs = m_Dotaz(a_sSql);
			m_Pusti(oRs);
			// No affected-row count is read from the Recordset; the result is always -1.
			return -1;
		}

		public void m_Zacni()
		{
			if(_company.InTransaction)
			{
				return;
			}
			_company.StartTransaction();
			_bNasa = true;
		}

		public void m_Skonci(bool a_bPotvrdit)
		{
			if(!_bNasa)
			{
				return;
			}
			// Cleared before the InTransaction check, so the flag is reset even when the
			// transaction was already ended elsewhere.
			_bNasa = false;
			if(!_company.InTransaction)
			{
				return;
			}
			_company.EndTransaction(a_bPotvrdit ? BoWfTransOpt.wf_Commit : BoWfTransOpt.wf_RollBack);
		}

		private Recordset m_Dotaz(string a_sSql)
		{
			Recordset oRs = (Recordset)_company.GetBusinessObject(BoObjectTypes.BoRecordset);
			try
			{
				oRs.DoQuery(a_sSql);
				return oRs;
			}
			catch
			{
				// If DoQuery throws, the Recordset is released here because the caller never
				// receives it.
				m_Pusti(oRs);
				throw;
			}
		}

		private static void m_Pusti(Recordset a_rs)
		{
			if(a_rs == null)
			{
				return;
			}
			try
			{
				Marshal.ReleaseComObject(a_rs);
			}
			catch
			{
				// ignorovane
			}
		}
	}
}
