// Stand-in of the outside library KIS.Database (it cannot be had): only the members that the
// courier DLL 011_KurierApiDllvDotNet4 calls, written from those calls. Quoting follows the
// platform the caller sets: MS SQL brackets with the dbo schema, HANA double quotes.
using System;
using System.Data;

namespace KIS.Database
{
	/// <summary>Databaza, pre ktoru sa skladaju mena objektov.</summary>
	public enum DatabasePlatform
	{
		MsSql,
		Hana
	}

	/// <summary>Vytvaranie prikazov a parametrov nad otvorenym spojenim.</summary>
	public static class DatabaseFactory
	{
		/// <summary>Cas na jeden prikaz v sekundach.</summary>
		public const int c_iTimeout = 120;

		/// <summary>Prikaz s textom a_sSql nad spojenim a_con; spojenie sa otvori, ak nie je otvorene.</summary>
		public static IDbCommand CreateCommand(string a_sSql, IDbConnection a_con)
		{
			if (a_con == null) throw new ArgumentNullException("a_con");
			if (a_con.State != ConnectionState.Open) a_con.Open();

			IDbCommand cmd = a_con.CreateCommand();
			cmd.CommandText = a_sSql;
			cmd.CommandTimeout = c_iTimeout;
			return cmd;
		}

		/// <summary>
		/// Prida parameter a_sNazov s hodnotou a_oHodnota. Na MS SQL ma meno predponu '@', na HANA
		/// ide meno bez predpony (v texte prikazu stoji ako :Meno).
		/// </summary>
		public static void AddParameter(IDbCommand a_cmd, string a_sNazov, object a_oHodnota)
		{
			if (a_cmd == null) throw new ArgumentNullException("a_cmd");

			string sMeno = (a_sNazov ?? "").Trim().TrimStart('@', ':');
			IDbDataParameter par = a_cmd.CreateParameter();
			par.ParameterName = DatabaseHelper.Platform == DatabasePlatform.Hana ? sMeno : "@" + sMeno;
			par.Value = a_oHodnota ?? DBNull.Value;
			// Text parameters only: the values come from the parameter table as strings.
			if (par.Value is string) par.DbType = DbType.String;
			a_cmd.Parameters.Add(par);
		}
	}

	/// <summary>Mena tabuliek a stlpcov v tvare platformy.</summary>
	public static class DatabaseHelper
	{
		private static string _sCommonDatabase = "";

		/// <summary>Platforma, pre ktoru sa mena skladaju. Nastavuje ju volajuci.</summary>
		public static DatabasePlatform Platform { get; set; }

		/// <summary>Spolocna databaza (na HANA schema) pre <see cref="CommonTable"/>.</summary>
		public static string CommonDatabase
		{
			get { return _sCommonDatabase; }
			set { _sCommonDatabase = (value ?? "").Trim(); }
		}

		/// <summary>Tabulka a_sTabulka v spolocnej databaze.</summary>
		public static string CommonTable(string a_sTabulka)
		{
			return Table(_sCommonDatabase, a_sTabulka);
		}

		/// <summary>
		/// Tabulka v databaze a_sDb: MS SQL [db].[dbo].[tab], HANA "db"."tab". Prazdna databaza
		/// znamena databazu (schemu) spojenia.
		/// </summary>
		public static string Table(string a_sDb, string a_sTabulka)
		{
			string sDb = (a_sDb ?? "").Trim();
			if (sDb.Length == 0) return Column(a_sTabulka);

			return Platform == DatabasePlatform.Hana
				? Column(sDb) + "." + Column(a_sTabulka)
				: Column(sDb) + ".[dbo]." + Column(a_sTabulka);
		}

		/// <summary>Meno v uvodzovkach platformy: MS SQL [meno], HANA "meno".</summary>
		public static string Column(string a_sMeno)
		{
			string s = a_sMeno ?? "";
			return Platform == DatabasePlatform.Hana
				? "\"" + s.Replace("\"", "\"\"") + "\""
				: "[" + s.Replace("]", "]]") + "]";
		}
	}
}
