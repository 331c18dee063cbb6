/*
 * Loads the SQL commands of module KurierAPI_DLL from the SqlResources common table and runs one
 * of them by its Code, using values from a parameter DataTable. Both run methods follow the same
 * path. Parameters for the code are loaded through LocalTableParameters only when none are
 * present, and the command text is looked up with its {COMMON:name} markers expanded. TABLE inputs
 * are then pasted into the text, the other VSTUP inputs become command parameters, and the command
 * is executed. RunSqlResourcesCommand writes results back into the Hodnota column of VYSTUP rows,
 * while RunSqlResourcesCommandToDataTable returns them as a new table. The parameter table must
 * have SqlResources_Code, DruhParam, Nazov, Definicia, Opak, Code64 and Hodnota columns.
 */
using System;
using System.Data;
using System.Collections.Generic;
using KIS.Database;

namespace KurierApiDllvDotNet4
{
	class TableSqlResources
	{
		public System.Data.DataTable datatable;

		public TableSqlResources(System.Data.IDbConnection scon) : this(scon, KurierApi.CommonDb)
		{
		}

		public TableSqlResources(System.Data.IDbConnection scon, string commonDb)
		{
			System.Data.DataColumn dc;

			// vytvorím prázdnú tabuľku
			this.datatable = new System.Data.DataTable();

			dc = new System.Data.DataColumn();
			dc.DataType = typeof(string);
			dc.ColumnName = "Code";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = typeof(string);
			dc.ColumnName = "Modul";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = typeof(string);
			dc.ColumnName = "Comment";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			dc = new System.Data.DataColumn();
			dc.DataType = typeof(string);
			dc.ColumnName = "CommandText";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.AllowDBNull = true;
			this.datatable.Columns.Add(dc);

			// načítaj dáta
			AppendValues(this.datatable, scon);
		}

		public void AppendValues(System.Data.DataTable dt, System.Data.IDbConnection scon)
		{
			// Only rows of module KurierAPI_DLL are loaded, and GetSqlResourceCommandText filters
			// on the same module again when it picks a command.
			using (var sjson = KIS.Database.DatabaseFactory.CreateCommand(@"
                SELECT
                    ""Code"",
                    ""Modul"",
                    ""Comment"",
                    ""CommandText""
                FROM " + KIS.Database.DatabaseHelper.CommonTable("SqlResources") + @"
                WHERE ""Modul"" = 'KurierAPI_DLL'", scon))
			using (var dtor = sjson.ExecuteReader())
			{
				while (dtor.Read())
				{
					System.Data.DataRow dr = dt.NewRow();
					dr["Code"] = dtor["Code"] != DBNull.Value ? dtor["Code"].ToString() : "";
					dr["Modul"] = dtor["Modul"] != DBNull.Value ? dtor["Modul"].ToString() : "";
					dr["Comment"] = dtor["Comment"] != DBNull.Value ? dtor["Comment"].ToString() : "";
					dr["CommandText"] = dtor["CommandText"] != DBNull.Value ? dtor["CommandText"].ToString() : "";
					dt.Rows.Add(dr);
				}
			}
		}

		/// <summary>
		/// Results are written into dtParameters in place rather than returned: each VYSTUP row of
		/// this code ends with a fresh Hodnota.
		/// </summary>
		public void RunSqlResourcesCommand(
			string sCode,
			DataTable dtParameters,
			DataTable dtSqlResources,
			LocalTableParameters tp,
			TableKurierApiParameter tkap,
			IDbConnection scon)
		{
			var existingRows = dtParameters.Select(
				$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}'");

			// Parameters are fetched only when no row yet carries this code, so repeated runs of
			// one code reuse the rows and values already in dtParameters.
			if (existingRows.Length == 0)
			{
				tp.GetParameters(sCode, dtParameters, tkap.datatable);
			}

			string query = GetSqlResourceCommandText(sCode, dtSqlResources);
			var drInputs = dtParameters.Select(
				$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}' AND DruhParam = 'VSTUP'");

			// TABLE inputs are substituted before the command is created because they change the
			// SQL text itself; AddCommandParameters then skips them, so each input is used in only
			// one way.
			ReplaceTableParameters(ref query, drInputs);

			using (var command = KIS.Database.DatabaseFactory.CreateCommand(query, scon))
			{
				AddCommandParameters(command, drInputs, query);

				// Text starting with EXEC, EXECUTE or CALL takes the path that walks every result
				// set; anything else reads only the first result set.
				bool bIsExecutionCommand = IsExecutionCommand(query);
				using (var reader = command.ExecuteReader())
				{
					// Outputs of an earlier run of the same code are cleared, so every run reads its own results.
					var drOutputs = dtParameters.Select(
						$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}' AND DruhParam = 'VYSTUP'");

					foreach (var drOutput in drOutputs)
					{
						drOutput["Hodnota"] = "";
					}

					if (bIsExecutionCommand)
					{
						// Procedure output may span several result sets, so this path reads all of
						// them and counts the values taken per output row.
						ProcessExecutionResultSets(reader, drOutputs);
					}
					else
					{
						// Counts the rows read so far, so it is 1 while the first row is
						// processed.
						int iColumnIndex = 0;

						{
							while (reader.Read())
							{
								iColumnIndex++;

								// The same VYSTUP rows are selected again for every data row; only
								// their Hodnota changes from row to row.
								var drSelectedOutputs = dtParameters.Select(
									$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}' AND DruhParam = 'VYSTUP'");

								foreach (var dataRow in drSelectedOutputs)
								{
									string sName = dataRow["Nazov"].ToString();

									// An output with no column of that name in the result keeps
									// its cleared empty value.
									if (!bHasColumn(reader, sName))
										continue;

									bool bIsOpak = dataRow["Opak"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);

									// Opak 'Y' collects every row, joined by "####": rows holding
									// A, B and C give "A####B####C", while any other output keeps
									// only the first row's value, here "A".
									if (bIsOpak && iColumnIndex > 1)
										dataRow["Hodnota"] = dataRow["Hodnota"] + "####";

									if (iColumnIndex == 1 || (bIsOpak && iColumnIndex > 1))
									{
										string value = reader[sName] != DBNull.Value
											? reader[sName].ToString()
											: "";

										// For PATHTOFILE the column value is a path. It is passed
										// with the lower-cased Code64 setting to
										// KurierApi.sGetFileContentFromPath, and that result is
										// stored instead of the path.
										if (dataRow["Definicia"].ToString().Equals("PATHTOFILE", StringComparison.OrdinalIgnoreCase))
											value = KurierApi.sGetFileContentFromPath(value, dataRow["Code64"].ToString().ToLowerInvariant());

										dataRow["Hodnota"] = dataRow["Hodnota"] + value;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Null, empty or blank text counts as a plain query; leading whitespace is ignored before
		/// the keyword test.
		/// </summary>
		private static bool IsExecutionCommand(string commandText)
		{
			if (string.IsNullOrWhiteSpace(commandText))
				return false;

			string text = commandText.TrimStart();

			return StartsWithSqlKeyword(text, "EXEC")
				|| StartsWithSqlKeyword(text, "EXECUTE")
				|| StartsWithSqlKeyword(text, "CALL");
		}

		/// <summary>
		/// A keyword counts only when the text ends right after it or the next character is
		/// whitespace, '[' or '"'. So "EXEC dbo.p" and "exec[dbo].p" match but "EXECUTED" does not.
		/// That is why EXECUTE is tested separately: for "EXECUTE p" the EXEC test fails at 'U'.
		/// </summary>
		private static bool StartsWithSqlKeyword(string text, string keyword)
		{
			if (!text.StartsWith(keyword, StringComparison.OrdinalIgnoreCase))
				return false;

			if (text.Length == keyword.Length)
				return true;

			char next = text[keyword.Length];
			return char.IsWhiteSpace(next) || next == '[' || next == '"';
		}

		private static void ProcessExecutionResultSets(IDataReader reader, DataRow[] outputRows)
		{
			// With no output rows the method returns at once, so nothing is read from the reader.
			if (reader == null || outputRows == null || outputRows.Length == 0)
				return;

			// Counts, per output row, how many values it has taken across all result sets, so the
			// first-only and joined rules apply to the whole procedure output rather than to each
			// set.
			var fieldCounters = new Dictionary<DataRow, int>();

			foreach (var outputRow in outputRows)
			{
				fieldCounters[outputRow] = 0;
			}

			// A do-while loop, so the current result set is read before NextResult moves to the
			// next one.
			do
			{
				while (reader.Read())
				{
					foreach (var outputRow in outputRows)
					{
						string sName = outputRow["Nazov"].ToString();

						if (!bHasColumn(reader, sName))
							continue;

						bool bIsOpak = outputRow["Opak"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
						int recordIndex = fieldCounters[outputRow];

						// INFORMIX proc result set obsahuje mathces aj row count
						if (!bIsOpak && recordIndex > 0)
							continue;

						string value = reader[sName] != DBNull.Value
							? reader[sName].ToString()
							: "";

						if (outputRow["Definicia"].ToString().Equals("PATHTOFILE", StringComparison.OrdinalIgnoreCase))
							value = KurierApi.sGetFileContentFromPath(value, outputRow["Code64"].ToString().ToLowerInvariant());

						// The separator is added only after a value was already stored. A column
						// found in set 1 with "a" and in set 2 with "b" gives "a####b" for Opak
						// 'Y' and "a" otherwise.
						if (bIsOpak && recordIndex > 0)
							outputRow["Hodnota"] = outputRow["Hodnota"] + "####";

						outputRow["Hodnota"] = outputRow["Hodnota"] + value;
						fieldCounters[outputRow] = recordIndex + 1;
					}
				}
			}
			while (reader.NextResult());
		}

		/// <summary>
		/// Runs the same preparation as RunSqlResourcesCommand but returns the result as a new
		/// DataTable, leaving the Hodnota values of the VYSTUP rows untouched.
		/// </summary>
		public System.Data.DataTable RunSqlResourcesCommandToDataTable(
			string sCode,
			System.Data.DataTable dtParameters,
			System.Data.DataTable dtSqlResources,
			LocalTableParameters tp,
			TableKurierApiParameter tkap,
			System.Data.IDbConnection scon)
		{
			// 1) nacitaj/aplikuj local + api parametre pre dany sql kod
			var cmp = dtParameters.Select(
				$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}'");

			if (cmp.Length == 0)
			{
				tp.GetParameters(sCode, dtParameters, tkap.datatable);
			}

			// 2) vezmi CommandText z Common.SqlResources
			string query = GetSqlResourceCommandText(sCode, dtSqlResources);

			// 3) nahrad @TableName / :TableName (TableName zo Zdroje)
			var drInputs = dtParameters.Select(
				$"SqlResources_Code = '{EscapeDataTableFilterValue(sCode)}' AND DruhParam = 'VSTUP'");

			ReplaceTableParameters(ref query, drInputs);

			// 4) spusti prikaz
			using (var command = KIS.Database.DatabaseFactory.CreateCommand(query, scon))
			{
				// 5) pridaj query parametre podla poradia (1., 2., ...)
				AddCommandParameters(command, drInputs, query);

				// 6) naplnenie DataTable z DataReadera
				var dt = new System.Data.DataTable();

				using (var reader = command.ExecuteReader())
				{
					// Load builds the columns from the reader's schema, so the returned table has
					// whatever columns the query yields, and it stays usable after the command is
					// disposed.
					dt.Load(reader);
				}

				return dt;
			}
		}

		/// <summary>
		/// Takes the first row matching module and code. A missing row, or a NULL or blank
		/// CommandText, throws with the code in the message, so no empty SQL is ever returned.
		/// </summary>
		private static string GetSqlResourceCommandText(string sCode, DataTable dtSqlResources)
		{
			var rows = dtSqlResources.Select(
				$"Modul = 'KurierAPI_DLL' AND Code = '{EscapeDataTableFilterValue(sCode)}'");

			if (rows.Length == 0)
				throw new Exception("SqlResource nebol nájdený. Code = " + sCode);

			string sQuery = rows[0]["CommandText"] != DBNull.Value
				? rows[0]["CommandText"].ToString()
				: "";

			if (string.IsNullOrWhiteSpace(sQuery))
				throw new Exception("SqlResource má prázdny CommandText. Code = " + sCode);

			return ExpandCommonTables(sQuery, sCode);
		}

		private static string ExpandCommonTables(string sQuery, string sCode)
		{
			// Text without any {COMMON: marker is returned unchanged, so KurierApi.CommonDb is
			// needed only when a marker appears.
			if (sQuery.IndexOf("{COMMON:", StringComparison.Ordinal) < 0)
				return sQuery;

			if (string.IsNullOrWhiteSpace(KurierApi.CommonDb))
				throw new Exception(
					"SqlResource " + sCode + " sa odvoláva na spoločnú databázu, ale KurierApi.CommonDb je prázdne. " +
					"Nastavuje ho volajúci pred vytvorením KurierApi.");

			var sb = new System.Text.StringBuilder(sQuery.Length + 64);
			int iPos = 0;

			while (true)
			{
				// Scanning resumes after the previous marker, and the text between markers is
				// copied unchanged.
				int iStart = sQuery.IndexOf("{COMMON:", iPos, StringComparison.Ordinal);
				if (iStart < 0)
				{
					sb.Append(sQuery, iPos, sQuery.Length - iPos);
					break;
				}

				int iEnd = sQuery.IndexOf('}', iStart + "{COMMON:".Length);
				if (iEnd < 0)
					throw new Exception("SqlResource " + sCode + " má neuzavretú značku {COMMON: - chýba '}'.");

				// The name between "{COMMON:" and the next '}' is trimmed, so "{COMMON: Foo }"
				// yields Foo. DatabaseHelper.Table then combines Foo with KurierApi.CommonDb, and
				// that replaces the whole marker.
				string sTable = sQuery.Substring(iStart + "{COMMON:".Length, iEnd - iStart - "{COMMON:".Length).Trim();
				if (sTable.Length == 0)
					throw new Exception("SqlResource " + sCode + " má prázdnu značku {COMMON:}.");

				sb.Append(sQuery, iPos, iStart - iPos);
				sb.Append(KIS.Database.DatabaseHelper.Table(KurierApi.CommonDb, sTable));
				iPos = iEnd + 1;
			}

			string sExpanded = sb.ToString();

			// The loop consumes every marker in the source text, so one left here can only come
			// from text inserted by DatabaseHelper.Table; it is rejected before reaching SQL.
			if (sExpanded.IndexOf("{COMMON:", StringComparison.Ordinal) >= 0)
				throw new Exception("SqlResource " + sCode + " má po dosadení stále značku {COMMON: - do SQL sa takto poslať nesmie.");

			return sExpanded;
		}

        private static void ReplaceTableParameters(ref String sQuery, DataRow[] drRows)
		{
			foreach (DataRow dr in drRows)
			{
				// TABLE parametrizácia
				if (dr["Definicia"].ToString().Equals("TABLE", StringComparison.OrdinalIgnoreCase))
				{
					string sName = dr["Nazov"].ToString();
					string sValue = dr["Hodnota"] != DBNull.Value
						? dr["Hodnota"].ToString()
						: "";

					sQuery = sQuery.Replace("@" + sName, sValue);
					sQuery = sQuery.Replace(":" + sName, sValue);
				}
			}
		}

		// zoznam parametrov - poradie bude dodrzane podla dr
		private static void AddCommandParameters(IDbCommand command, DataRow[] drRows, string query)
		{
			// Values are passed as strings taken from Hodnota, or as DBNull when Hodnota is NULL;
			// TABLE rows are skipped because ReplaceTableParameters already put them into the
			// text.
			foreach (DataRow dr in drRows)
			{
				// TABLE param ID/XPath/HodnParam patria do configu a nie do query parametrov
				if (dr["Definicia"].ToString().Equals("TABLE", StringComparison.OrdinalIgnoreCase))
					continue;

				// NULL ostáva NULL
				object value = dr["Hodnota"] != DBNull.Value
					? dr["Hodnota"].ToString()
					: DBNull.Value;

				// Firebird/Informix pouzíva pozicne '?' parametre, nie menne @Param
				KIS.Database.DatabaseFactory.AddParameter(command, dr["Nazov"].ToString(), value);
			}
		}

		/// <summary>
		/// Compares names case-insensitively against the reader's schema, so an output named
		/// "trackingNo" matches a column "TRACKINGNO"; a blank name or a missing schema gives
		/// false.
		/// </summary>
		private static bool bHasColumn(IDataReader reader, string columnName)
		{
			if (reader == null || string.IsNullOrWhiteSpace(columnName))
				return false;

			var schema = reader.GetSchemaTable();
			if (schema == null)
				return false;

			foreach (DataRow schemaRow in schema.Rows)
			{
				string schemaColumnName = schemaRow["ColumnName"] != DBNull.Value
					? schemaRow["ColumnName"].ToString()
					: "";

				if (string.Equals(schemaColumnName, columnName, StringComparison.OrdinalIgnoreCase))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted DataTable.Select literal: a'b
		/// becomes a''b, and null becomes an empty string.
		/// </summary>
		private static string EscapeDataTableFilterValue(string value)
		{
			return (value ?? "").Replace("'", "''");
		}
	}
}
