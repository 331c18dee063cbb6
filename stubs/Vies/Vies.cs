// Stand-in of the EU VIES REST service, which cannot be reached here: a small HTTP server on
// 127.0.0.1 answering the one call the library makes (007 Api/Vies.cs),
//
//   GET <any prefix>/ms/{country}/vat/{number}   e.g. /taxation_customs/vies/rest-api/ms/SK/vat/2121212121
//
// by looking the number up in a data file read anew on every request. One VAT number a line:
//
//   SK2121212121<TAB>Firma s.r.o.<TAB>Hlavna 1|811 01 Bratislava
//
// (country code and number without spaces, the trader's name, the address lines joined by "|";
// empty lines and lines starting with # are skipped). A number in the file is valid and answers
// its name and address; any other number of a member state is not valid ("---" for name and
// address, as VIES answers); a country code that is not a member state is refused with 400
// INVALID_INPUT. Point the library at it with CALLAZA_VIES_URL=http://127.0.0.1:<port>/ms/{0}/vat/{1}.
//
//   mono Vies.exe [--port 8736] --data <file>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Vies
{
	public static class Program
	{
		private static readonly string[] i_asStaty = { "AT", "BE", "BG", "CY", "CZ", "DE", "DK", "EE", "EL", "ES", "FI", "FR",
			"HR", "HU", "IE", "IT", "LT", "LU", "LV", "MT", "NL", "PL", "PT", "RO", "SE", "SI", "SK", "XI" };

		public static int Main(string[] a_asArgs)
		{
			int iPort = 8736;
			string sData = null;
			for (int i = 0; i + 1 < a_asArgs.Length; i += 2)
			{
				if (a_asArgs[i] == "--port") iPort = int.Parse(a_asArgs[i + 1], CultureInfo.InvariantCulture);
				else if (a_asArgs[i] == "--data") sData = a_asArgs[i + 1];
			}
			if (sData == null)
			{
				Console.Error.WriteLine("mono Vies.exe [--port 8736] --data <subor s IC DPH>");
				return 1;
			}

			HttpListener lis = new HttpListener();
			lis.Prefixes.Add("http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
			lis.Start();
			Console.WriteLine("VIES stand-in: http://127.0.0.1:" + iPort + "/ms/{0}/vat/{1}  data " + Path.GetFullPath(sData));
			while (lis.IsListening)
			{
				HttpListenerContext ctx = lis.GetContext();
				int iStav;
				try { iStav = m_Vybav(ctx, sData); }
				catch (Exception ex) { iStav = m_Odpoved(ctx, 500, new JObject { ["actionSucceed"] = false, ["errorWrappers"] = new JArray(new JObject { ["error"] = "SERVICE_UNAVAILABLE", ["message"] = ex.Message }) }); }
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + ctx.Request.Url.AbsolutePath + " -> " + iStav);
			}
			return 0;
		}

		private static int m_Vybav(HttpListenerContext a_ctx, string a_sData)
		{
			string[] asCast = a_ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			int iMs = Array.LastIndexOf(asCast, "ms");
			if (a_ctx.Request.HttpMethod != "GET" || iMs < 0 || iMs + 4 != asCast.Length || asCast[iMs + 2] != "vat")
				return m_Odpoved(a_ctx, 404, new JObject { ["actionSucceed"] = false, ["errorWrappers"] = new JArray(new JObject { ["error"] = "NOT_FOUND" }) });

			string sStat = asCast[iMs + 1].ToUpperInvariant();
			string sCislo = asCast[iMs + 3].Replace(" ", "").ToUpperInvariant();
			if (!i_asStaty.Contains(sStat) || sCislo.Length == 0)
				return m_Odpoved(a_ctx, 400, new JObject { ["actionSucceed"] = false, ["errorWrappers"] = new JArray(new JObject { ["error"] = "INVALID_INPUT" }) });

			string[] asZaznam = m_Najdi(a_sData, sStat + sCislo);
			JObject jo = new JObject
			{
				["isValid"] = asZaznam != null,
				["requestDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
				["userError"] = asZaznam != null ? "VALID" : "INVALID",
				["name"] = asZaznam != null ? asZaznam[1] : "---",
				["address"] = asZaznam != null ? asZaznam[2].Replace("|", "\n") : "---",
				["requestIdentifier"] = "",
				["originalVatNumber"] = sCislo,
				["vatNumber"] = sCislo
			};
			return m_Odpoved(a_ctx, 200, jo);
		}

		/// <summary>Riadok s IC DPH (krajina + cislo): [ic dph, nazov, adresa]; null, ked v subore nie je.</summary>
		private static string[] m_Najdi(string a_sData, string a_sIcDph)
		{
			foreach (string sRiadok in File.ReadAllLines(a_sData, Encoding.UTF8))
			{
				if (sRiadok.Trim().Length == 0 || sRiadok.TrimStart().StartsWith("#", StringComparison.Ordinal)) continue;
				string[] asPole = sRiadok.Split('\t');
				if (string.Equals(asPole[0].Replace(" ", "").Trim(), a_sIcDph, StringComparison.OrdinalIgnoreCase))
					return new[] { asPole[0].Trim(), asPole.Length > 1 ? asPole[1].Trim() : "", asPole.Length > 2 ? asPole[2].Trim() : "" };
			}
			return null;
		}

		private static int m_Odpoved(HttpListenerContext a_ctx, int a_iStav, JObject a_jo)
		{
			byte[] ab = Encoding.UTF8.GetBytes(a_jo.ToString());
			a_ctx.Response.StatusCode = a_iStav;
			a_ctx.Response.ContentType = "application/json; charset=utf-8";
			a_ctx.Response.ContentLength64 = ab.Length;
			a_ctx.Response.OutputStream.Write(ab, 0, ab.Length);
			a_ctx.Response.OutputStream.Close();
			return a_iStav;
		}
	}
}
