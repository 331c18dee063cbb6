/*
 * Builds SQL literal text and runs SQL over an ADO.NET connection, with the same read, command and
 * transaction operations as the DI-API access class. Each call opens the connection on demand
 * through m_Otvor and attaches the current _tr, so commands issued between m_Zacni and m_Skonci
 * all run in one transaction.
 */
using System;
using System.Data;
using System.Globalization;

namespace CALLAZA.EFAKTURY.Lib.Data
{
	/// <summary>Skladanie SQL literalov.</summary>
	public static class SqlLiteral
	{
		public static string m_Text(object a_o)
		{
			if(a_o == null || a_o == System.DBNull.Value)
				return "NULL";

			// Single quotes are doubled and the value is wrapped as a Unicode literal, e.g. it's
			// becomes N'it''s'; null and DBNull give the bare keyword NULL.
			return "N'" + a_o.ToString().Replace("'", "''") + "'";
		}

		public static string m_Cislo(int a_i)
		{
			return a_i.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Datumovy literal vo formate 'yyyyMMdd', bez casu.
		/// </summary>
		public static string m_Datum(DateTime a_dt)
		{
			// Only the date part is written, as digits in year-month-day order with no separators,
			// using the invariant culture so the output does not depend on the thread's culture.
			return "'" + a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
		}
	}

	/// <summary>
	/// Pristup k DB SAP pomocou ADO.NET.
	/// </summary>
	public class SqlFirmaPristup : IFirmaPristup
	{
		private readonly IDbConnection _con;
		private IDbTransaction _tr;

		/// <summary>Konstruktor s pripojenim na databazu</summary>
		public SqlFirmaPristup(IDbConnection a_con)
		{
			if(a_con == null)
			{
				throw new ArgumentNullException("a_con");
			}

			_con = a_con;
		}

		/// <summary>Popis sposobu pristupu</summary>
		public string p_Popis
		{
			get
			{
				return "SQL";
			}
		}

		/// <summary>Cislo zo skalarneho dotazu. Pri NULL vrati 0.</summary>
		public int m_Cislo(string a_sSql)
		{
			m_Otvor();
			using(IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = a_sSql;
				// _tr is null outside an m_Zacni..m_Skonci pair, and the command then runs without
				// a transaction.
				cmd.Transaction = _tr;
				object vJedna = cmd.ExecuteScalar();
				return vJedna == null || vJedna == System.DBNull.Value ? 0 : Convert.ToInt32(vJedna, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>Text zo skalarneho dotazu. Pri NULL vrati ''.</summary>
		public string m_Text(string a_sSql)
		{
			m_Otvor();
			using(IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = a_sSql;
				cmd.Transaction = _tr;
				object vJedna = cmd.ExecuteScalar();
				return vJedna == null || vJedna == System.DBNull.Value ? "" : Convert.ToString(vJedna).Trim();
			}
		}

		public int m_Prikaz(string a_sSql)
		{
			m_Otvor();
			using(IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = a_sSql;
				cmd.Transaction = _tr;
				return cmd.ExecuteNonQuery();
			}
		}

		public void m_Zacni()
		{
			m_Otvor();
			// A second m_Zacni while a transaction is open reuses that transaction rather than
			// nesting a new one.
			if(_tr == null)
			{
				_tr = _con.BeginTransaction();
			}
		}

		public void m_Skonci(bool a_bPotvrdit)
		{
			if(_tr == null)
			{
				return;
			}
			try
			{
				if(a_bPotvrdit)
				{
					_tr.Commit();
				}
				else
				{
					_tr.Rollback();
				}
			}
			finally
			{
				// Dispose and the reset run even if Commit or Rollback throws, so the next m_Zacni
				// can begin a fresh transaction.
				_tr.Dispose();
				_tr = null;
			}
		}

		private void m_Otvor()
		{
			if(_con.State != ConnectionState.Open)
			{
				_con.Open();
			}
		}
	}
}
