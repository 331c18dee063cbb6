// Stand-in of the e-invoice access point (providers SFT, EDI and FLW), which cannot be had here.
// A small HTTP server on 127.0.0.1 that serves only the endpoints the courier DLL's shipped
// web-service definitions (011_KurierApiDllvDotNet4/sql) call. Everything is computed from the
// requests and the data folder: sent documents are validated by parsing the UBL XML and kept with
// their events; received documents are the files put into <data>/<provider>/inbox.
//
//   mono AccessPoint.exe [--port 8734] [--data <folder>]
//
//   SFT (JSON)  POST /sft/api/v1/validate                     {fileName, content(base64)}
//               POST /sft/api/v1/out-transaction/send         {fileName, content, reference}
//               GET  /sft/api/v1/out-transaction/status/{id}
//               GET  /sft/api/v1/in-transaction/list
//               GET  /sft/api/v1/in-transaction/download-doc/{id}
//               POST /sft/api/v1/in-transaction/ack/{id}
//   EDI (XML)   POST /edi/ws/validateDocument | sendInterchange | getStatus | receiveInterchange
//   FLW (JSON)  POST /flw/api/documents/validate, POST /flw/api/documents,
//               GET  /flw/api/documents/{id}/state, GET /flw/api/inbox, GET /flw/api/inbox/{id},
//               GET  /flw/api/inbox/{id}/xml, POST /flw/api/inbox/{id}/ack
//
// A sent document is ACCEPTED; the next status query finds it DELIVERED. A file
// <data>/<provider>/out/<id>.status holding a status word (e.g. REJECTED) sets the status instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccessPoint
{
	public static class Program
	{
		public static int Main(string[] a_asArgs)
		{
			int iPort = 8734;
			string sData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AccessPoint_data");
			for (int i = 0; i + 1 < a_asArgs.Length; i += 2)
			{
				if (a_asArgs[i] == "--port") iPort = int.Parse(a_asArgs[i + 1], CultureInfo.InvariantCulture);
				else if (a_asArgs[i] == "--data") sData = a_asArgs[i + 1];
			}

			Server srv = new Server(iPort, sData);
			srv.m_Start();
			Console.WriteLine("AccessPoint stand-in: http://127.0.0.1:" + iPort + "/  data " + Path.GetFullPath(sData));
			srv.m_Obsluhuj();
			return 0;
		}
	}

	/// <summary>Dokumenty jedneho poskytovatela: out (odoslane), inbox (na prijem), in (prijate).</summary>
	public class Sklad
	{
		public const string c_sAccepted = "ACCEPTED";
		public const string c_sDelivered = "DELIVERED";
		public const string c_sNew = "NEW";
		public const string c_sTaken = "TAKEN";
		public const string c_sAck = "ACKNOWLEDGED";

		private readonly string _sAdr;
		private readonly object _zamok = new object();

		public Sklad(string a_sAdr)
		{
			_sAdr = a_sAdr;
			foreach (string s in new[] { "out", "inbox", "in" }) Directory.CreateDirectory(Path.Combine(_sAdr, s));
		}

		private string m_NoveId()
		{
			string sSubor = Path.Combine(_sAdr, "counter.txt");
			int i = File.Exists(sSubor) ? int.Parse(File.ReadAllText(sSubor).Trim(), CultureInfo.InvariantCulture) : 1000;
			i++;
			File.WriteAllText(sSubor, i.ToString(CultureInfo.InvariantCulture));
			return i.ToString(CultureInfo.InvariantCulture);
		}

		private static string m_Cas() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture); }

		private string m_Cesta(string a_sSmer, string a_sId, string a_sPripona)
		{
			string sId = new string((a_sId ?? "").Where(char.IsLetterOrDigit).ToArray());
			return Path.Combine(_sAdr, a_sSmer, sId + a_sPripona);
		}

		private JObject m_Meta(string a_sSmer, string a_sId)
		{
			string s = m_Cesta(a_sSmer, a_sId, ".json");
			return File.Exists(s) ? m_Citaj(s) : null;
		}

		/// <summary>Meta zo suboru; casy ostavaju textom, ako boli zapisane.</summary>
		private static JObject m_Citaj(string a_sSubor)
		{
			using (JsonTextReader rd = new JsonTextReader(new StringReader(File.ReadAllText(a_sSubor))))
			{
				rd.DateParseHandling = DateParseHandling.None;
				return JObject.Load(rd);
			}
		}

		private void m_UlozMeta(string a_sSmer, JObject a_jo)
		{
			File.WriteAllText(m_Cesta(a_sSmer, (string)a_jo["id"], ".json"), a_jo.ToString());
		}

		private static void m_Udalost(JObject a_jo, string a_sStav, string a_sZavaznost)
		{
			JArray ja = (JArray)a_jo["events"];
			ja.Add(new JObject { ["id"] = (string)a_jo["id"] + "-" + (ja.Count + 1).ToString(CultureInfo.InvariantCulture), ["status"] = a_sStav, ["time"] = m_Cas(), ["severity"] = a_sZavaznost });
			a_jo["status"] = a_sStav;
		}

		/// <summary>Ulozi odoslany dokument; vrati jeho meta (id, status, events).</summary>
		public JObject m_Odosli(string a_sXml, string a_sSubor, string a_sReferencia, string a_sHash)
		{
			lock (_zamok)
			{
				string sId = m_NoveId();
				File.WriteAllText(m_Cesta("out", sId, ".xml"), a_sXml, new UTF8Encoding(false));
				JObject jo = new JObject { ["id"] = sId, ["fileName"] = a_sSubor ?? "", ["reference"] = a_sReferencia ?? "", ["hash"] = a_sHash, ["events"] = new JArray() };
				m_Udalost(jo, c_sAccepted, "info");
				m_UlozMeta("out", jo);
				return jo;
			}
		}

		/// <summary>Stav odoslaneho dokumentu; ACCEPTED sa pri otazke zmeni na DELIVERED, subor .status ho prepise.</summary>
		public JObject m_Stav(string a_sId)
		{
			lock (_zamok)
			{
				JObject jo = m_Meta("out", a_sId);
				if (jo == null) return null;

				string sPrepis = m_Cesta("out", a_sId, ".status");
				string sStav = (string)jo["status"];
				if (File.Exists(sPrepis))
				{
					string sNovy = File.ReadAllText(sPrepis).Trim().ToUpperInvariant();
					if (sNovy.Length > 0 && sNovy != sStav) m_Udalost(jo, sNovy, sNovy == "REJECTED" || sNovy == "FAILED" ? "error" : "info");
				}
				else if (sStav == c_sAccepted)
				{
					m_Udalost(jo, c_sDelivered, "info");
				}
				m_UlozMeta("out", jo);
				return jo;
			}
		}

		/// <summary>Subory z inbox presunie do in s novym id a udajmi odosielatela z XML.</summary>
		private void m_PrevezmiInbox()
		{
			foreach (string sSubor in Directory.GetFiles(Path.Combine(_sAdr, "inbox")).OrderBy(s => s, StringComparer.Ordinal))
			{
				string sXml = File.ReadAllText(sSubor, Encoding.UTF8);
				string sId = m_NoveId();
				File.WriteAllText(m_Cesta("in", sId, ".xml"), sXml, new UTF8Encoding(false));
				string[] asOd = Validator.m_Odosielatel(sXml);
				JObject jo = new JObject
				{
					["id"] = sId, ["fileName"] = Path.GetFileName(sSubor), ["status"] = c_sNew, ["created"] = m_Cas(),
					["senderName"] = asOd[0], ["senderId"] = asOd[1], ["senderVat"] = asOd[2], ["utid"] = ""
				};
				m_UlozMeta("in", jo);
				File.Delete(sSubor);
			}
		}

		private List<JObject> m_Prijate()
		{
			return Directory.GetFiles(Path.Combine(_sAdr, "in"), "*.json")
				.Select(m_Citaj)
				.OrderBy(jo => int.Parse((string)jo["id"], CultureInfo.InvariantCulture)).ToList();
		}

		/// <summary>Nove (nepotvrdene) prijate dokumenty.</summary>
		public List<JObject> m_Nove()
		{
			lock (_zamok)
			{
				m_PrevezmiInbox();
				return m_Prijate().Where(jo => (string)jo["status"] == c_sNew).ToList();
			}
		}

		/// <summary>
		/// Prijem cez UTID: nove dokumenty sa oznacia ako prevzate tymto UTID; UTID, ktore uz
		/// bolo, vrati tu istu davku so stavom UTIDREUSED.
		/// </summary>
		public List<JObject> m_PrijmiUtid(string a_sUtid, out bool a_bZnovu)
		{
			lock (_zamok)
			{
				m_PrevezmiInbox();
				List<JObject> lst = m_Prijate().Where(jo => (string)jo["utid"] == a_sUtid && a_sUtid.Length > 0).ToList();
				a_bZnovu = lst.Count > 0;
				if (a_bZnovu) return lst;

				lst = m_Prijate().Where(jo => (string)jo["status"] == c_sNew).ToList();
				foreach (JObject jo in lst)
				{
					jo["utid"] = a_sUtid;
					jo["status"] = c_sTaken;
					m_UlozMeta("in", jo);
				}
				return lst;
			}
		}

		public JObject m_Prijaty(string a_sId)
		{
			lock (_zamok) return m_Meta("in", a_sId);
		}

		public string m_ObsahPrijateho(string a_sId)
		{
			string s = m_Cesta("in", a_sId, ".xml");
			return File.Exists(s) ? File.ReadAllText(s, Encoding.UTF8) : null;
		}

		public JObject m_Potvrd(string a_sId)
		{
			lock (_zamok)
			{
				JObject jo = m_Meta("in", a_sId);
				if (jo == null) return null;
				jo["status"] = c_sAck;
				m_UlozMeta("in", jo);
				return jo;
			}
		}
	}

	/// <summary>Kontrola UBL dokladu parsovanim XML.</summary>
	public static class Validator
	{
		private static readonly XNamespace c_nsCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
		private static readonly XNamespace c_nsCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

		public static string m_Hash(string a_sXml)
		{
			using (SHA256 sha = SHA256.Create())
				return BitConverter.ToString(sha.ComputeHash(new UTF8Encoding(false).GetBytes(a_sXml ?? ""))).Replace("-", "").ToLowerInvariant();
		}

		/// <summary>Nalezy [zavaznost, text]; zavaznost fatal/error/warning.</summary>
		public static List<string[]> m_Over(string a_sXml)
		{
			List<string[]> lst = new List<string[]>();
			XDocument xd;
			try { xd = XDocument.Parse(a_sXml ?? ""); }
			catch (Exception ex)
			{
				lst.Add(new[] { "fatal", "XML nie je spravne formovane: " + ex.Message });
				return lst;
			}

			XElement xRoot = xd.Root;
			string sTyp = xRoot.Name.LocalName;
			if ((sTyp != "Invoice" && sTyp != "CreditNote") || xRoot.Name.NamespaceName != "urn:oasis:names:specification:ubl:schema:xsd:" + sTyp + "-2")
			{
				lst.Add(new[] { "fatal", "Korenovy element " + xRoot.Name + " nie je UBL Invoice ani CreditNote." });
				return lst;
			}

			if (xRoot.Element(c_nsCbc + "CustomizationID") == null) lst.Add(new[] { "warning", "Chyba cbc:CustomizationID." });
			if (string.IsNullOrWhiteSpace((string)xRoot.Element(c_nsCbc + "ID"))) lst.Add(new[] { "error", "Chyba cbc:ID (cislo dokladu)." });

			DateTime dt;
			string sDatum = (string)xRoot.Element(c_nsCbc + "IssueDate");
			if (!DateTime.TryParseExact(sDatum ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
				lst.Add(new[] { "error", "cbc:IssueDate '" + sDatum + "' nie je datum RRRR-MM-DD." });

			if (xRoot.Element(c_nsCbc + sTyp + "TypeCode") == null) lst.Add(new[] { "error", "Chyba cbc:" + sTyp + "TypeCode." });
			if (string.IsNullOrWhiteSpace((string)xRoot.Element(c_nsCbc + "DocumentCurrencyCode"))) lst.Add(new[] { "error", "Chyba cbc:DocumentCurrencyCode." });

			foreach (string sStrana in new[] { "AccountingSupplierParty", "AccountingCustomerParty" })
			{
				XElement xStrana = xRoot.Element(c_nsCac + sStrana);
				if (xStrana == null) { lst.Add(new[] { "error", "Chyba cac:" + sStrana + "." }); continue; }
				if (xStrana.Descendants(c_nsCbc + "EndpointID").FirstOrDefault() == null)
					lst.Add(new[] { "warning", "cac:" + sStrana + " nema cbc:EndpointID." });
			}

			XElement xSuma = xRoot.Element(c_nsCac + "LegalMonetaryTotal");
			decimal dSuma;
			if (xSuma == null || !decimal.TryParse((string)xSuma.Element(c_nsCbc + "PayableAmount") ?? "", NumberStyles.Number, CultureInfo.InvariantCulture, out dSuma))
				lst.Add(new[] { "error", "Chyba cac:LegalMonetaryTotal/cbc:PayableAmount." });

			List<XElement> lstRiadky = xRoot.Elements(c_nsCac + sTyp + "Line").ToList();
			if (lstRiadky.Count == 0)
			{
				lst.Add(new[] { "error", "Doklad nema ziadny riadok cac:" + sTyp + "Line." });
			}
			else if (xSuma != null && xSuma.Element(c_nsCbc + "LineExtensionAmount") != null)
			{
				decimal dRiadky = 0, dCelkom;
				foreach (XElement xR in lstRiadky)
				{
					decimal d;
					if (decimal.TryParse((string)xR.Element(c_nsCbc + "LineExtensionAmount") ?? "", NumberStyles.Number, CultureInfo.InvariantCulture, out d)) dRiadky += d;
				}
				if (decimal.TryParse((string)xSuma.Element(c_nsCbc + "LineExtensionAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out dCelkom)
					&& Math.Abs(dCelkom - dRiadky) > 0.01m)
					lst.Add(new[] { "error", "Sucet riadkov " + dRiadky.ToString(CultureInfo.InvariantCulture) + " sa nerovna LineExtensionAmount " + dCelkom.ToString(CultureInfo.InvariantCulture) + "." });
			}
			return lst;
		}

		public static bool m_Platny(List<string[]> a_lst)
		{
			return !a_lst.Any(a => a[0] == "fatal" || a[0] == "error");
		}

		/// <summary>Odosielatel z UBL: [meno, EndpointID, DIC/IC DPH].</summary>
		public static string[] m_Odosielatel(string a_sXml)
		{
			string[] a = { "", "", "" };
			try
			{
				XElement xStrana = XDocument.Parse(a_sXml).Root.Element(c_nsCac + "AccountingSupplierParty");
				if (xStrana == null) return a;
				a[0] = (string)xStrana.Descendants(c_nsCac + "PartyName").Elements(c_nsCbc + "Name").FirstOrDefault()
					?? (string)xStrana.Descendants(c_nsCbc + "RegistrationName").FirstOrDefault() ?? "";
				a[1] = (string)xStrana.Descendants(c_nsCbc + "EndpointID").FirstOrDefault() ?? "";
				a[2] = (string)xStrana.Descendants(c_nsCac + "PartyTaxScheme").Elements(c_nsCbc + "CompanyID").FirstOrDefault() ?? "";
			}
			catch (Exception) { }
			return a;
		}
	}

	/// <summary>HTTP server a smerovanie poziadaviek poskytovatelov.</summary>
	public class Server
	{
		private readonly HttpListener _lis = new HttpListener();
		private readonly int _iPort;
		private readonly Dictionary<string, Sklad> _dicSklad = new Dictionary<string, Sklad>(StringComparer.OrdinalIgnoreCase);

		public Server(int a_iPort, string a_sData)
		{
			_iPort = a_iPort;
			foreach (string s in new[] { "sft", "edi", "flw" }) _dicSklad[s] = new Sklad(Path.Combine(a_sData, s));
			_lis.Prefixes.Add("http://127.0.0.1:" + a_iPort.ToString(CultureInfo.InvariantCulture) + "/");
		}

		public void m_Start() { _lis.Start(); }

		public void m_Obsluhuj()
		{
			while (_lis.IsListening)
			{
				HttpListenerContext ctx = _lis.GetContext();
				int iStav;
				try { iStav = m_Vybav(ctx); }
				catch (Exception ex)
				{
					// odpoved uz mohol uzavriet sam HttpListener (napr. 411 pri POST bez dlzky)
					try { iStav = m_Json(ctx, 500, new JObject { ["errorCode"] = "SERVER", ["message"] = ex.Message }); }
					catch (Exception) { iStav = -1; }
				}
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + iStav);
			}
		}

		private int m_Vybav(HttpListenerContext a_ctx)
		{
			string[] asCast = a_ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			string sMetoda = a_ctx.Request.HttpMethod;
			string sTelo;
			using (StreamReader sr = new StreamReader(a_ctx.Request.InputStream, Encoding.UTF8)) sTelo = sr.ReadToEnd();

			Sklad sklad;
			if (asCast.Length < 2 || !_dicSklad.TryGetValue(asCast[0], out sklad)) return m_Nenajdene(a_ctx, "Neznamy poskytovatel.");
			string sCesta = string.Join("/", asCast.Skip(1)).ToLowerInvariant();

			switch (asCast[0].ToLowerInvariant())
			{
				case "sft": return m_Sft(a_ctx, sklad, sMetoda, sCesta, asCast, sTelo);
				case "edi": return m_Edi(a_ctx, sklad, sMetoda, sCesta, sTelo);
				default: return m_Flw(a_ctx, sklad, sMetoda, sCesta, asCast, sTelo);
			}
		}

		// ------------------------------------------------------------------ SFT

		private int m_Sft(HttpListenerContext a_ctx, Sklad a_sklad, string a_sMetoda, string a_sCesta, string[] a_asCast, string a_sTelo)
		{
			string sPosledny = a_asCast[a_asCast.Length - 1];

			if (a_sMetoda == "POST" && a_sCesta == "api/v1/validate")
			{
				JObject jo = JObject.Parse(a_sTelo);
				string sXml = m_ZBase64((string)jo["content"]);
				List<string[]> lst = Validator.m_Over(sXml);
				return m_Json(a_ctx, 200, new JObject
				{
					["isValid"] = Validator.m_Platny(lst), ["docHash"] = Validator.m_Hash(sXml),
					["issues"] = new JArray(lst.Select(a => new JObject { ["severity"] = a[0], ["message"] = a[1] }))
				});
			}
			if (a_sMetoda == "POST" && a_sCesta == "api/v1/out-transaction/send")
			{
				JObject jo = JObject.Parse(a_sTelo);
				string sXml = m_ZBase64((string)jo["content"]);
				List<string[]> lst = Validator.m_Over(sXml);
				if (!Validator.m_Platny(lst))
					return m_Json(a_ctx, 422, new JObject { ["errorCode"] = "INVALID_DOCUMENT", ["message"] = string.Join(" ", lst.Where(a => a[0] != "warning").Select(a => a[1])) });
				JObject joDok = a_sklad.m_Odosli(sXml, (string)jo["fileName"], (string)jo["reference"], Validator.m_Hash(sXml));
				return m_Json(a_ctx, 201, new JObject { ["transactionId"] = joDok["id"], ["status"] = joDok["status"] });
			}
			if (a_sMetoda == "GET" && a_sCesta.StartsWith("api/v1/out-transaction/status/"))
			{
				JObject joDok = a_sklad.m_Stav(sPosledny);
				if (joDok == null) return m_Json(a_ctx, 404, new JObject { ["errorCode"] = "NOT_FOUND", ["message"] = "Transakcia " + sPosledny + " neexistuje." });
				return m_Json(a_ctx, 200, new JObject { ["transactionId"] = joDok["id"], ["status"] = joDok["status"], ["events"] = joDok["events"] });
			}
			if (a_sMetoda == "GET" && a_sCesta == "api/v1/in-transaction/list")
			{
				return m_Json(a_ctx, 200, new JObject
				{
					["items"] = new JArray(a_sklad.m_Nove().Select(jo => new JObject
					{
						["id"] = jo["id"], ["status"] = jo["status"], ["senderName"] = jo["senderName"], ["senderId"] = jo["senderId"],
						["senderVat"] = jo["senderVat"], ["created"] = jo["created"], ["fileName"] = jo["fileName"]
					}))
				});
			}
			if (a_sMetoda == "GET" && a_sCesta.StartsWith("api/v1/in-transaction/download-doc/"))
				return m_Xml(a_ctx, a_sklad, sPosledny);
			if (a_sMetoda == "POST" && a_sCesta.StartsWith("api/v1/in-transaction/ack/"))
			{
				JObject jo = a_sklad.m_Potvrd(sPosledny);
				if (jo == null) return m_Json(a_ctx, 404, new JObject { ["errorCode"] = "NOT_FOUND", ["message"] = "Sprava " + sPosledny + " neexistuje." });
				return m_Json(a_ctx, 200, new JObject { ["id"] = jo["id"], ["status"] = jo["status"] });
			}
			return m_Nenajdene(a_ctx, a_sMetoda + " /sft/" + a_sCesta);
		}

		// ------------------------------------------------------------------ EDI

		private int m_Edi(HttpListenerContext a_ctx, Sklad a_sklad, string a_sMetoda, string a_sCesta, string a_sTelo)
		{
			if (a_sMetoda != "POST" || !a_sCesta.StartsWith("ws/")) return m_Nenajdene(a_ctx, a_sMetoda + " /edi/" + a_sCesta);
			XElement xIn = XDocument.Parse(a_sTelo).Root;
			Func<string, string> fnHodnota = s => (string)xIn.Descendants().FirstOrDefault(x => x.Name.LocalName == s) ?? "";

			switch (a_sCesta.Substring(3))
			{
				case "validatedocument":
				{
					string sXml = m_ZBase64(fnHodnota("content"));
					List<string[]> lst = Validator.m_Over(sXml);
					return m_XmlOdpoved(a_ctx, 200, new XElement("validateDocumentResponse",
						new XElement("valid", Validator.m_Platny(lst) ? "true" : "false"), new XElement("hash", Validator.m_Hash(sXml)),
						lst.Select(a => new XElement("issue", new XElement("severity", a[0]), new XElement("message", a[1])))));
				}
				case "sendinterchange":
				{
					string sXml = m_ZBase64(fnHodnota("content"));
					List<string[]> lst = Validator.m_Over(sXml);
					if (!Validator.m_Platny(lst))
						return m_XmlOdpoved(a_ctx, 500, new XElement("fault", new XElement("code", "INVALID_DOCUMENT"),
							new XElement("message", string.Join(" ", lst.Where(a => a[0] != "warning").Select(a => a[1])))));
					JObject joDok = a_sklad.m_Odosli(sXml, fnHodnota("fileName"), fnHodnota("reference"), Validator.m_Hash(sXml));
					return m_XmlOdpoved(a_ctx, 200, new XElement("sendInterchangeResponse",
						new XElement("interchangeId", (string)joDok["id"]), new XElement("status", (string)joDok["status"])));
				}
				case "getstatus":
				{
					JObject joDok = a_sklad.m_Stav(fnHodnota("interchangeId"));
					if (joDok == null)
						return m_XmlOdpoved(a_ctx, 500, new XElement("fault", new XElement("code", "NOT_FOUND"), new XElement("message", "Interchange " + fnHodnota("interchangeId") + " neexistuje.")));
					return m_XmlOdpoved(a_ctx, 200, new XElement("getStatusResponse",
						new XElement("interchangeId", (string)joDok["id"]), new XElement("status", (string)joDok["status"]),
						((JArray)joDok["events"]).Select(e => new XElement("event", new XElement("id", (string)e["id"]), new XElement("status", (string)e["status"]),
							new XElement("time", (string)e["time"]), new XElement("severity", (string)e["severity"])))));
				}
				case "receiveinterchange":
				{
					bool bZnovu;
					List<JObject> lst = a_sklad.m_PrijmiUtid(fnHodnota("utid"), out bZnovu);
					return m_XmlOdpoved(a_ctx, 200, new XElement("receiveInterchangeResponse",
						new XElement("utidStatus", bZnovu ? "UTIDREUSED" : "OK"),
						lst.Select(jo => new XElement("message", new XElement("id", (string)jo["id"]), new XElement("status", (string)jo["status"]),
							new XElement("senderName", (string)jo["senderName"]), new XElement("senderId", (string)jo["senderId"]),
							new XElement("senderVat", (string)jo["senderVat"]), new XElement("time", (string)jo["created"]),
							new XElement("fileName", (string)jo["fileName"]),
							new XElement("payload", Convert.ToBase64String(new UTF8Encoding(false).GetBytes(a_sklad.m_ObsahPrijateho((string)jo["id"]) ?? "")))))));
				}
			}
			return m_Nenajdene(a_ctx, a_sMetoda + " /edi/" + a_sCesta);
		}

		// ------------------------------------------------------------------ FLW

		private int m_Flw(HttpListenerContext a_ctx, Sklad a_sklad, string a_sMetoda, string a_sCesta, string[] a_asCast, string a_sTelo)
		{
			string[] asC = a_asCast.Skip(1).ToArray();   // api, documents|inbox, ...

			if (a_sMetoda == "POST" && a_sCesta == "api/documents/validate")
			{
				string sXml = m_ZBase64((string)JObject.Parse(a_sTelo)["content"]);
				List<string[]> lst = Validator.m_Over(sXml);
				return m_Json(a_ctx, 200, new JObject
				{
					["valid"] = Validator.m_Platny(lst), ["hash"] = Validator.m_Hash(sXml),
					["errors"] = new JArray(lst.Select(a => new JObject { ["level"] = a[0], ["text"] = a[1] }))
				});
			}
			if (a_sMetoda == "POST" && a_sCesta == "api/documents")
			{
				JObject jo = JObject.Parse(a_sTelo);
				string sXml = m_ZBase64((string)jo["content"]);
				List<string[]> lst = Validator.m_Over(sXml);
				if (!Validator.m_Platny(lst))
					return m_Json(a_ctx, 400, new JObject { ["error"] = new JObject { ["code"] = "INVALID_DOCUMENT", ["text"] = string.Join(" ", lst.Where(a => a[0] != "warning").Select(a => a[1])) } });
				JObject joDok = a_sklad.m_Odosli(sXml, (string)jo["fileName"], (string)jo["reference"], Validator.m_Hash(sXml));
				return m_Json(a_ctx, 201, new JObject { ["documentId"] = joDok["id"], ["state"] = joDok["status"] });
			}
			if (a_sMetoda == "GET" && asC.Length == 4 && asC[1] == "documents" && asC[3] == "state")
			{
				JObject joDok = a_sklad.m_Stav(asC[2]);
				if (joDok == null) return m_Json(a_ctx, 404, new JObject { ["error"] = new JObject { ["code"] = "NOT_FOUND", ["text"] = "Dokument " + asC[2] + " neexistuje." } });
				return m_Json(a_ctx, 200, new JObject
				{
					["documentId"] = joDok["id"], ["state"] = joDok["status"],
					["history"] = new JArray(((JArray)joDok["events"]).Select(e => new JObject { ["id"] = e["id"], ["state"] = e["status"], ["at"] = e["time"], ["level"] = e["severity"] }))
				});
			}
			if (a_sMetoda == "GET" && a_sCesta == "api/inbox")
			{
				return m_Json(a_ctx, 200, new JObject
				{
					["documents"] = new JArray(a_sklad.m_Nove().Select(jo => new JObject
					{
						["id"] = jo["id"], ["state"] = jo["status"], ["receivedAt"] = jo["created"], ["fileName"] = jo["fileName"],
						["sender"] = new JObject { ["name"] = jo["senderName"], ["id"] = jo["senderId"], ["vat"] = jo["senderVat"] }
					}))
				});
			}
			if (a_sMetoda == "GET" && asC.Length == 3 && asC[1] == "inbox")
			{
				JObject jo = a_sklad.m_Prijaty(asC[2]);
				if (jo == null) return m_Json(a_ctx, 404, new JObject { ["error"] = new JObject { ["code"] = "NOT_FOUND", ["text"] = "Dokument " + asC[2] + " neexistuje." } });
				return m_Json(a_ctx, 200, new JObject
				{
					["id"] = jo["id"], ["state"] = jo["status"], ["fileName"] = jo["fileName"],
					["xmlUrl"] = "http://127.0.0.1:" + _iPort.ToString(CultureInfo.InvariantCulture) + "/flw/api/inbox/" + Uri.EscapeDataString((string)jo["id"]) + "/xml"
				});
			}
			if (a_sMetoda == "GET" && asC.Length == 4 && asC[1] == "inbox" && asC[3] == "xml")
				return m_Xml(a_ctx, a_sklad, asC[2]);
			if (a_sMetoda == "POST" && asC.Length == 4 && asC[1] == "inbox" && asC[3] == "ack")
			{
				JObject jo = a_sklad.m_Potvrd(asC[2]);
				if (jo == null) return m_Json(a_ctx, 404, new JObject { ["error"] = new JObject { ["code"] = "NOT_FOUND", ["text"] = "Dokument " + asC[2] + " neexistuje." } });
				return m_Json(a_ctx, 200, new JObject { ["id"] = jo["id"], ["state"] = jo["status"] });
			}
			return m_Nenajdene(a_ctx, a_sMetoda + " /flw/" + a_sCesta);
		}

		// ------------------------------------------------------------------ odpovede

		private static string m_ZBase64(string a_s)
		{
			return new UTF8Encoding(false).GetString(Convert.FromBase64String((a_s ?? "").Trim())).TrimStart('\uFEFF');
		}

		private static int m_Xml(HttpListenerContext a_ctx, Sklad a_sklad, string a_sId)
		{
			string sXml = a_sklad.m_ObsahPrijateho(a_sId);
			JObject jo = a_sklad.m_Prijaty(a_sId);
			if (sXml == null) return m_Nenajdene(a_ctx, "Sprava " + a_sId + " neexistuje.");
			a_ctx.Response.Headers["Content-Disposition"] = "attachment; filename=\"" + (string)jo["fileName"] + "\"";
			return m_Posli(a_ctx, 200, "application/xml; charset=utf-8", sXml);
		}

		private static int m_Json(HttpListenerContext a_ctx, int a_iStav, JObject a_jo)
		{
			return m_Posli(a_ctx, a_iStav, "application/json; charset=utf-8", a_jo.ToString(Formatting.None));
		}

		private static int m_XmlOdpoved(HttpListenerContext a_ctx, int a_iStav, XElement a_x)
		{
			return m_Posli(a_ctx, a_iStav, "text/xml; charset=utf-8", new XDocument(a_x).ToString());
		}

		private static int m_Nenajdene(HttpListenerContext a_ctx, string a_sCo)
		{
			return m_Posli(a_ctx, 404, "text/plain; charset=utf-8", "Nenajdene: " + a_sCo);
		}

		private static int m_Posli(HttpListenerContext a_ctx, int a_iStav, string a_sTyp, string a_sTelo)
		{
			byte[] arr = new UTF8Encoding(false).GetBytes(a_sTelo);
			a_ctx.Response.StatusCode = a_iStav;
			a_ctx.Response.ContentType = a_sTyp;
			a_ctx.Response.ContentLength64 = arr.Length;
			a_ctx.Response.OutputStream.Write(arr, 0, arr.Length);
			a_ctx.Response.OutputStream.Close();
			return a_iStav;
		}
	}
}
