/*
 * Loads every courier web-service definition from the KurierAPIWebServis common table into a
 * DataTable and finds one definition by its numeric ID. The constructor defines the columns, then
 * AppendValues reads all rows over an already open connection, turning NULLs into 0 or empty
 * strings. drGetWebServiceDefinition searches whatever table it is given and fails loudly when the
 * ID is absent.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using KIS.Database;

namespace KurierApiDllvDotNet4
{
	internal class TableKurierAPIWebServis
	{
		public DataTable datatable;

		public TableKurierAPIWebServis(System.Data.IDbConnection scon)
		{
			DataColumn dc;

			//vytvorim prazdnu tabulku
			this.datatable = new DataTable();

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int64");
			dc.ColumnName = "ID";
			dc.ReadOnly = true;
			// Unlike the other columns, ID is unique, so two database rows with the same ID make
			// Rows.Add throw a ConstraintException and the constructor fails.
			dc.Unique = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int64");
			dc.ColumnName = "ID_KurierAPI";
			dc.ReadOnly = true;
			dc.Unique = false;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "TypKom";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Druh";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "URL";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "WSDL";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Path";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "ContentType";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Header";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "TemplateIN";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);


			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Popis";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "IgnorujError";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			// Called only after all columns are defined, because AppendValues writes every column
			// by name into rows that must match this schema.
			AppendValues(this.datatable, scon);
		}

		public void AppendValues(System.Data.DataTable dt, System.Data.IDbConnection scon)
		{
			// There is no WHERE or ORDER BY, so all definitions are loaded in whatever order the
			// database returns them.
			using(var sjson = KIS.Database.DatabaseFactory.CreateCommand(@"
					SELECT 
						""ID"",
						""ID_KurierAPI"",
						""TypKom"",
						""Druh"",
						""URL"",
						""WSDL"",
						""Path"",
						""ContentType"",
						""Header"",
						""TemplateIN"",
						""Popis"",
						""IgnorujError""
				  FROM " + KIS.Database.DatabaseHelper.CommonTable("KurierAPIWebServis"), scon))
			using(var dtor = sjson.ExecuteReader())
			{
				while(dtor.Read())
				{
					DataRow dr = dt.NewRow();
					dr["ID"] = Convert.ToInt64(dtor["ID"]);
					// A NULL ID_KurierAPI becomes 0, and NULL text columns below become empty
					// strings.
					dr["ID_KurierAPI"] = dtor["ID_KurierAPI"] != DBNull.Value ? Convert.ToInt64(dtor["ID_KurierAPI"]) : 0;
					dr["TypKom"] = dtor["TypKom"] != DBNull.Value ? dtor["TypKom"].ToString() : "";
					dr["Druh"] = dtor["Druh"] != DBNull.Value ? dtor["Druh"].ToString() : "";
					dr["URL"] = dtor["URL"] != DBNull.Value ? dtor["URL"].ToString() : "";
					dr["WSDL"] = dtor["WSDL"] != DBNull.Value ? dtor["WSDL"].ToString() : "";
					dr["Path"] = dtor["Path"] != DBNull.Value ? dtor["Path"].ToString() : "";
					dr["ContentType"] = dtor["ContentType"] != DBNull.Value ? dtor["ContentType"].ToString() : "";
					dr["Header"] = dtor["Header"] != DBNull.Value ? dtor["Header"].ToString() : "";
					dr["TemplateIN"] = dtor["TemplateIN"] != DBNull.Value ? dtor["TemplateIN"].ToString() : "";
					dr["Popis"] = dtor["Popis"] != DBNull.Value ? dtor["Popis"].ToString() : "";
					// IgnorujError is upper-cased, so "y" is stored as "Y" and anything reading
					// this column can compare against upper-case text only.
					dr["IgnorujError"] = dtor["IgnorujError"] != DBNull.Value ? dtor["IgnorujError"].ToString().ToUpper() : "";
					
					dt.Rows.Add(dr);
				}
			}
		}
		public DataRow drGetWebServiceDefinition(long iWebServiceID, DataTable dtWebServis)
		{
			// The ID is formatted with the invariant culture, so the filter is a plain integer
			// such as "ID = 42" whatever the current culture.
			var drArrWebService = dtWebServis.Select("ID = " + iWebServiceID.ToString(System.Globalization.CultureInfo.InvariantCulture));

			// A missing ID throws with the ID in the message instead of returning null, so callers
			// never receive a null row.
			if (drArrWebService.Length == 0)
				throw new Exception("WebService definícia nebola nájdená pre ID = " + iWebServiceID.ToString());

			// In this class's own table ID is unique, so there is at most one match; for any other
			// table the first match is returned.
			return drArrWebService[0];
		}
	}
}
