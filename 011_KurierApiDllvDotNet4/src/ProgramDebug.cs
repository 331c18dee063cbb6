/*
 * Runs one courier API call locally against a SQL Server database and prints the outcome. It also
 * defines TableKurierApiParameter, which loads the API's parameter definitions into an in-memory
 * DataTable. Main gets an unopened connection from scCreateNewConnection and opens it. It passes
 * that connection both to the KurierApi constructor and to runKurierAPI, then closes it and writes
 * either the returned string or the exception message to the console. TableKurierApiParameter
 * fills its table inside its constructor, so each new instance reads the database once and needs
 * an open connection at that moment.
 */
using System;
using System.Data.SqlClient;

namespace KurierApiDllvDotNet4
{
	class ProgramDebug
	{
		// IBA POKUS O LOKALNE SPUSTENIE
		public static void Main(string[] args)
		{
					// The connection comes back unopened and must be opened before KurierApi or
					// any reader uses it; an exception from Open is not caught and ends the
					// program.
					SqlConnection conn = scCreateNewConnection();
					conn.Open();
					KurierApi k = new KurierApi(conn);

					string result="";
					try {
						// Every argument is a fixed literal, so each run repeats exactly the same
						// call; the open connection is passed here again although the constructor
						// already received it.
						result = k.runKurierAPI("LENTLAC_GEA_TEST", 801767796, "2", "GEA_20240902173512_801767796_2_4.ZPL, GEA_20240902173512_801767796_3_4.ZPL, GEA_20240902173512_801767796_4_4.ZPL", 1, 1, conn);
					}
					catch (Exception e) {

						// Any exception from the call becomes the printed text, so the program
						// reports the message instead of stopping, and the connection below is
						// still closed.
						result = e.Message;
					}

					conn.Close();
					conn.Dispose();

		 		 Console.WriteLine(result);
		}
		public static SqlConnection scCreateNewConnection()
		{
			string connstr = "";

			SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();

			csb.DataSource = "dbserver.example";
			// Integrated security logs in with the Windows account the process runs under, so the
			// connection string carries no user name or password.
			csb.IntegratedSecurity = true;
			csb.InitialCatalog = "GBM_Common";
			connstr = csb.ConnectionString;

			return new SqlConnection(connstr);
		}
	}
	/// <summary>
	/// Holds every row of the KurierAPIParameter common table as a DataTable, built once when the
	/// instance is created.
	/// </summary>
	class TableKurierApiParameter
	{
		public System.Data.DataTable datatable;

		public TableKurierApiParameter(System.Data.IDbConnection scon)
		{
			System.Data.DataColumn dc;

			//vytvorim prazdnu tabulku
			this.datatable = new System.Data.DataTable();

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.Int64");
			dc.ColumnName = "ID";
			// ReadOnly only blocks changes once a row is attached to the table; AppendValues
			// writes each value into a detached row from NewRow before Rows.Add, so that order
			// must be kept.
			dc.ReadOnly = true;
			dc.Unique = false;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.Int64");
			dc.ColumnName = "ID_KurierAPIWebServis";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "SqlResources_Code";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Nazov";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "DruhParam";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Definicia";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "XPath";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "HodnParam";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "HodnOK";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Code64";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Opak";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.Int32");
			dc.ColumnName = "Poradie";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "VystupParam";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Zdroj";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);
			// Rows are loaded only after all columns exist, because AppendValues writes every
			// column by name.
			AppendValues(this.datatable, scon);
		}
		public void AppendValues(System.Data.DataTable dt, System.Data.IDbConnection scon)
		{
			System.Data.DataRow dr;
			// Zdroj is computed in SQL: a NULL ID_KurierAPIWebServis yields 'SQL', any value
			// yields 'WebService'. Rows arrive sorted by Poradie.
			using(var sjson = KIS.Database.DatabaseFactory.CreateCommand(@"
					SELECT
						""ID"",
						""ID_KurierAPIWebServis"",
						""SqlResources_Code"",
						""Nazov"",
						""DruhParam"",
						""Definicia"",
						""XPath"",
						""HodnParam"",
						""HodnOK"",
						""Code64"",
						""Opak"",
						""Poradie"",
						""VystupParam"",
						CASE
							WHEN " + KIS.Database.DatabaseHelper.Column("ID_KurierAPIWebServis") + @" IS NULL THEN 'SQL'
							ELSE 'WebService'
						END AS ""Zdroj""
					FROM " + KIS.Database.DatabaseHelper.CommonTable("KurierAPIParameter") + @"
					ORDER BY ""Poradie"""
			 , scon))
			using(var dtor = sjson.ExecuteReader())
			{
				while(dtor.Read())
				{
					dr = dt.NewRow();
					// ID is read without a NULL check, so a NULL ID in the database makes the
					// conversion throw and stops the whole load.
					dr["ID"] = Convert.ToInt64(dtor["ID"]);
					// A NULL link becomes 0 here, so Zdroj is what still tells the two kinds
					// apart: a row with NULL gets ID_KurierAPIWebServis 0 and Zdroj 'SQL'.
					dr["ID_KurierAPIWebServis"] = dtor["ID_KurierAPIWebServis"] != DBNull.Value ? Convert.ToInt64(dtor["ID_KurierAPIWebServis"]) : 0;
					// Text columns map NULL to an empty string, so later code sees "" and never
					// DBNull for them.
					dr["SqlResources_Code"] = dtor["SqlResources_Code"] != DBNull.Value ? dtor["SqlResources_Code"].ToString() : "";
					dr["Nazov"] = dtor["Nazov"] != DBNull.Value ? dtor["Nazov"].ToString() : "";
					dr["DruhParam"] = dtor["DruhParam"] != DBNull.Value ? dtor["DruhParam"].ToString() : "";
					dr["Definicia"] = dtor["Definicia"] != DBNull.Value ? dtor["Definicia"].ToString() : "";
					dr["XPath"] = dtor["XPath"] != DBNull.Value ? dtor["XPath"].ToString() : "";
					dr["HodnParam"] = dtor["HodnParam"] != DBNull.Value ? dtor["HodnParam"].ToString() : "";
					dr["HodnOK"] = dtor["HodnOK"] != DBNull.Value ? dtor["HodnOK"].ToString() : "";
					dr["Code64"] = dtor["Code64"] != DBNull.Value ? dtor["Code64"].ToString() : "";
					dr["Opak"] = dtor["Opak"] != DBNull.Value ? dtor["Opak"].ToString() : "";
					// A NULL Poradie becomes 0.
					dr["Poradie"] = dtor["Poradie"] != DBNull.Value ? Convert.ToInt32(dtor["Poradie"]) : 0;
					dr["VystupParam"] = dtor["VystupParam"] != DBNull.Value ? dtor["VystupParam"].ToString() : "";
					dr["Zdroj"] = dtor["Zdroj"] != DBNull.Value ? dtor["Zdroj"].ToString() : "";
					dt.Rows.Add(dr);
				}
			}
		}
	}
}
