/*
 * Turns a UBL Invoice or CreditNote XML text into one self-contained, printable HTML page, and can
 * also write that page to a file. Callers enter through m_Html for a string, through m_DoSuboru or
 * m_ZoSuboru for files, or through m_ZXmlIo, which picks the XML from a repository row or its
 * stored paths and then calls m_DoSuboru. m_Zostav finds the UBL root, registers the cbc and cac
 * prefixes and asks each section builder in turn for an HTML fragment; a fragment is empty when
 * its data is absent. All XML reading goes through m_H, m_Uzol and m_Uzly, which turn missing
 * nodes and XPath errors into empty results, and text from the XML passes m_Esc before it enters
 * the markup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Nahlad elektronickeho dokladu - XML vo formate UBL 2.1 (EN 16931 /
    /// PEPPOL BIS Billing 3.0) sa prelozi do HTML, z ktoreho sa da tlacit.
    ///
    /// Ide o HTML, nie o oficialny vzor faktury. Je to pomocka na kontrolu obsahu pred
    /// odoslanim alebo po prijati.
    /// </summary>
    public static class NahladHtml
    {
        /// <summary>
        /// The cbc and cac URIs are registered as prefixes in every namespace manager of this
        /// class, so every XPath string below depends on them. The Invoice and CreditNote URIs are
        /// used only by m_NajdiUbl, when the root element is not itself a UBL document and the
        /// document has to be searched below it.
        /// </summary>
        private const string c_sCbc        = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private const string c_sCac        = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private const string c_sInvoice    = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        private const string c_sCreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";

        /// <summary>
        /// Returns the Windows user's locale ID as a number. m_KulturaWindows turns it into a
        /// CultureInfo once, when the static fields are initialised, and that culture then formats
        /// every printed date and the creation time in the footer.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();

        /// <summary>
        /// Kultura pouzivatela Windows. Podla nej sa tlacia datumy a cas vytvorenia.
        /// </summary>
        private static readonly CultureInfo i_clsWin = m_KulturaWindows();

        /// <summary>
        /// Sirky stlpcov mriezky cisel polozky, v poradi stlpcov.
        /// </summary>
        private static readonly string[] i_asSirky = new[]
        {
            "24%", "8%", "5%", "11%", "10%", "10%", "12%", "7%", "13%"
        };

        /// <summary>
        /// HTML z XML. Vrati cely dokument.
        /// </summary>
        public static string m_Html(string a_sXml, string a_sPopisZdroja)
        {
            // Parsing and composing are wrapped separately, so the error page can tell a malformed
            // XML apart from a failure while building sections. In both cases the caller gets a
            // complete HTML page with the exception message escaped, not an exception. A null
            // argument is loaded as empty text and ends on the first error page.
            XmlDocument doc = new XmlDocument();
            try
            {
                // Whitespace-only nodes are dropped while loading; element text is trimmed again
                // by m_H, so layout whitespace in the source never reaches the page.
                doc.PreserveWhitespace = false;
                doc.LoadXml(a_sXml ?? "");
            }
            catch (Exception x)
            {
                return m_Stranka("Doklad sa nedá zobraziť",
                    "<p class='chyba'>XML sa nepodarilo načítať:<br>" + m_Esc(x.Message) + "</p>",
                    a_sPopisZdroja);
            }

            try
            {
                // m_Zostav returns its own page for a document that is neither an Invoice nor a
                // CreditNote; an exception thrown by any section builder or by the barcode helpers
                // lands in the catch below and replaces the whole page.
                return m_Zostav(doc, a_sPopisZdroja);
            }
            catch (Exception x)
            {
                return m_Stranka("Doklad sa nepodarilo poskladať",
                    "<p class='chyba'>" + m_Esc(x.Message) + "</p>",
                    a_sPopisZdroja);
            }
        }

        /// <summary>
        /// Zapise HTML do suboru a vrati cestu. Bez cielu da docasny subor.
        /// </summary>
        public static string m_DoSuboru(string a_sXml, string a_sPopisZdroja, string a_sCesta)
        {
            // The page is built before the path is chosen, so a file is written even for XML that
            // could not be read; it then holds the error page. Without a target path, the name
            // comes from the document number through m_CisloDoMena, which parses the XML a second
            // time on its own.
            string html = m_Html(a_sXml, a_sPopisZdroja);

            string cesta = string.IsNullOrEmpty(a_sCesta)
                ? Path.Combine(Path.GetTempPath(), "eFAKTURA_nahlad_" + m_CisloDoMena(a_sXml) + ".html")
                : a_sCesta;

            // Existujuci subor sa neprepise, dostane volne meno.
            cesta = m_VolneMeno(cesta);

            // Written as UTF-8 without a byte order mark, matching the charset declared in the
            // page head. The returned path can differ from the one passed in, because m_VolneMeno
            // picks another name when the file exists, so callers must open the returned path, not
            // their own.
            File.WriteAllText(cesta, html, new UTF8Encoding(false));
            return cesta;
        }

        /// <summary>Nahlad XML zo suboru.</summary>
        public static string m_ZoSuboru(string a_sCestaKXml, string a_sCielHtml)
        {
            // An empty or missing path throws FileNotFoundException instead of producing an error
            // page. The file is parsed by m_PrecitajXml before m_Html sees it, so a malformed file
            // throws its XmlException from this method rather than becoming an HTML error page.
            // The source path itself becomes the footer description.
            if (string.IsNullOrEmpty(a_sCestaKXml) || !File.Exists(a_sCestaKXml))
            {
                throw new FileNotFoundException("XML sa nenašlo.", a_sCestaKXml ?? "");
            }
            return m_DoSuboru(m_PrecitajXml(a_sCestaKXml), a_sCestaKXml, a_sCielHtml);
        }

        /// <summary>
        /// Nahlad riadku @CALLAZA_FXMLIO. Najprv vystupne XML z tabulky, potom vstupne,
        /// a az potom subor na disku.
        /// </summary>
        public static string m_ZXmlIo(XmlIoRepository a_repo, string a_sCode, string a_sCielHtml)
        { return m_ZXmlIo(a_repo, a_sCode, a_sCielHtml, ZdrojXmlIo.Automaticky); }

        /// <summary>
        /// Nahlad podla toho, ktory XML si vyberieme.
        /// </summary>
        /// <param name="a_zdroj">
        /// Automaticky       - vystupne, vstupne, potom subor.
        /// Vstupne / Vystupne - cielene; ked dany XML nie je, nahlad povie preco a nezoberie ten druhy.
        /// VstupneZoSuboru / VystupneZoSuboru - cielene, ale subor namiesto tabulky.
        /// </param>
        public static string m_ZXmlIo(XmlIoRepository a_repo, string a_sCode, string a_sCielHtml, ZdrojXmlIo a_zdroj)
        {
            // A missing repository and an unknown Code both throw, unlike problems inside the XML,
            // which m_Html reports as a page. The caller therefore has to handle exceptions for
            // row lookup and for the case where no XML source exists at all.
            if (a_repo == null)
            {
                throw new ArgumentNullException("a_repo");
            }

            XmlIoObsah o = a_repo.m_Obsah(a_sCode);
            if (o == null)
            {
                throw new InvalidOperationException(
                    "@CALLAZA_FXMLIO nemá riadok s Code = " + a_sCode + ".");
            }

            // The footer description is built once and each branch below appends where the XML
            // came from. p_Smer equal to "I" is labelled as received and every other value,
            // including empty, as sent. The document number appears only when positive; DocNum 0
            // adds nothing.
            string popis = "@CALLAZA_FXMLIO " + o.p_Code
                         + (o.p_DocNum > 0 ? "   ·   doklad č. " + o.p_DocNum : "")
                         + (o.p_Smer == "I" ? "   ·   prijaté" : "   ·   odoslané");

            // The four explicit sources are handed to m_Jedna, which never falls back to the other
            // direction. Any other value, including Automaticky, leaves the switch and continues
            // with the full fallback chain below.
            switch (a_zdroj)
            {
                case ZdrojXmlIo.Vystupne:
                    return m_Jedna(o, a_sCielHtml, popis, true, true);

                case ZdrojXmlIo.Vstupne:
                    return m_Jedna(o, a_sCielHtml, popis, false, true);

                case ZdrojXmlIo.VystupneZoSuboru:
                    return m_Jedna(o, a_sCielHtml, popis, true, false);

                case ZdrojXmlIo.VstupneZoSuboru:
                    return m_Jedna(o, a_sCielHtml, popis, false, false);

                default:
                    break;
            }

            // Fallback order in automatic mode: stored output XML, stored input XML, then the
            // output file path and the input file path. An empty string counts as missing, so an
            // empty column simply passes on to the next source, and the footer names which source
            // was used.
            if (!string.IsNullOrEmpty(o.p_XmlOut))
            {
                return m_DoSuboru(o.p_XmlOut, popis + "   ·   XML po úpravách", a_sCielHtml);
            }
            if (!string.IsNullOrEmpty(o.p_XmlIn))
            {
                return m_DoSuboru(o.p_XmlIn, popis + "   ·   XML pred úpravami", a_sCielHtml);
            }

            // A path counts only when its file exists at call time; the first existing file wins,
            // is read through m_PrecitajXml and its full path is appended to the footer
            // description.
            foreach (string cesta in new[] { o.p_CestaOut, o.p_CestaIn })
            {
                if (!string.IsNullOrEmpty(cesta) && File.Exists(cesta))
                {
                    return m_DoSuboru(m_PrecitajXml(cesta), popis + "   ·   " + cesta, a_sCielHtml);
                }
            }

            // Reaching this point means every source was empty or missing. The exception text
            // lists both paths through m_CestaText, so the user sees which path was never recorded
            // and which one points to a file that is gone.
            StringBuilder sbP = new StringBuilder();
            sbP.Append("Riadok @CALLAZA_FXMLIO ").Append(o.p_Code).Append(" nemá uložené XML")
               .Append(o.p_Orezane ? " (orezané pre veľkosť)" : "").Append(" a ani jeden súbor na disku nie je:\r\n");
            sbP.Append("  ").Append(m_CestaText(o.p_CestaOut, "výstupná")).Append("\r\n");
            sbP.Append("  ").Append(m_CestaText(o.p_CestaIn, "vstupná"));
            throw new InvalidOperationException(sbP.ToString());
        }

        /// <summary>
        /// a_bVystup selects the output or the input set: XML text, file path, and the column and
        /// path-field names used only in messages. a_bAjZTabulky false skips the stored XML and
        /// looks only at the file. Only the chosen direction is tried; there is no fallback to the
        /// other one.
        /// </summary>
        private static string m_Jedna(XmlIoObsah a_o, string a_sCielHtml, string a_sPopis, bool a_bVystup, bool a_bAjZTabulky)
        {
            string nazov = a_bVystup ? "výstupné" : "vstupné";
            string xml   = a_bVystup ? a_o.p_XmlOut : a_o.p_XmlIn;
            string cesta = a_bVystup ? a_o.p_CestaOut : a_o.p_CestaIn;
            string utilita = a_bVystup ? "U_CALLAZA_XMLOUT" : "U_CALLAZA_XMLIN";
            string knoflik = a_bVystup ? "U_CALLAZA_VYSTUP" : "U_CALLAZA_VSTUP";

            // Stored XML wins over the file when the table may be used; the footer then names the
            // column the text came from.
            if (a_bAjZTabulky && !string.IsNullOrEmpty(xml))
            {
                return m_DoSuboru(xml, a_sPopis + "   ·   " + nazov + " XML (" + utilita + ")", a_sCielHtml);
            }

            // The file is tried only when the stored text was skipped or empty; a recorded path
            // whose file no longer exists is not used and ends in the error below.
            if (!string.IsNullOrEmpty(cesta) && File.Exists(cesta))
            {
                return m_DoSuboru(m_PrecitajXml(cesta), a_sPopis + "   ·   " + nazov + " XML   ·   " + cesta, a_sCielHtml);
            }

            // Nenasiel sa - povedat preco.
            StringBuilder sb = new StringBuilder();
            // The message names the row, the missing direction and why the table gave nothing,
            // either an empty column (with the p_Orezane remark when set) or a deliberately
            // skipped table, followed by the state of the path.
            sb.Append("Riadok @CALLAZA_FXMLIO ").Append(a_o.p_Code)
              .Append(" nemá ").Append(nazov).Append(" XML.\r\n");
            if (a_bAjZTabulky)
            {
                sb.Append("  ").Append(utilita).Append(" je prázdny")
                  .Append(a_o.p_Orezane ? " (orezané pre veľkosť)" : "").Append(".\r\n");
            }
            else
            {
                sb.Append("  obsah v tabuľke sa na želanie preskočil.\r\n");
            }
            sb.Append("  ").Append(knoflik).Append(": ").Append(m_CestaText(cesta, nazov));

            throw new InvalidOperationException(sb.ToString());
        }

        /// <summary>
        /// Three outcomes: no path recorded, a path followed by a note that the file does not
        /// exist, or the bare path when the file is there. Example: an empty output path with side
        /// name "výstupná" reads "(výstupná cesta nie je zapísaná)".
        /// </summary>
        private static string m_CestaText(string a_sCesta, string a_sStrana)
        {
            if (string.IsNullOrEmpty(a_sCesta))
            {
                return "(" + a_sStrana + " cesta nie je zapísaná)";
            }
            return a_sCesta + (File.Exists(a_sCesta) ? "" : "   — súbor neexistuje");
        }

        /// <summary>
        /// Loading from a stream lets the XML parser honour the encoding declared in the file. The
        /// document is then re-serialised with OuterXml, so the rest of the class works on a string
        /// and m_Html parses it a second time. Parse and IO errors propagate to the caller.
        /// </summary>
        private static string m_PrecitajXml(string a_sCesta)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            using (Stream s = File.OpenRead(a_sCesta))
            {
                doc.Load(s);
            }
            return doc.OuterXml;
        }

        // ------------------------------------------------------------------ skladba

        private static string m_Zostav(XmlDocument a_doc, string a_sPopisZdroja)
        {
            // The manager is built on the document's name table and registers only cbc and cac;
            // every XPath passed to m_H, m_Uzol and m_Uzly during composition must use these two
            // prefixes.
            XmlNamespaceManager nsm = new XmlNamespaceManager(a_doc.NameTable);
            nsm.AddNamespace("cbc", c_sCbc);
            nsm.AddNamespace("cac", c_sCac);

            // m_NajdiUbl accepts a root named Invoice or CreditNote in any namespace, or finds a
            // UBL element nested deeper, for example inside an envelope.
            XmlNode ubl = m_NajdiUbl(a_doc);
            if (ubl == null)
            {
                return m_Stranka("Neznámy dokument",
                    "<p class='chyba'>V súbore nie je ani Invoice, ani CreditNote.</p>",
                    a_sPopisZdroja);
            }

            // Credit notes use other element names for the type code, the lines and the quantity,
            // so this flag goes to every builder that reads them. The local name is compared
            // ignoring case.
            bool bDobropis = string.Equals(ubl.LocalName, "CreditNote", StringComparison.OrdinalIgnoreCase);

            // The currency code is read once and handed to the sections; the document charges and
            // the totals append it to amounts, and an empty code leaves amounts without a unit.
            string sMena = m_H(ubl, nsm, "cbc:DocumentCurrencyCode");

            // The order of the appends is the order on the page: header, parties, lines, document
            // charges, totals, QR payment, notes and attachments, then the batch and serial pages
            // and the delivery breakdown, which start new printed pages through the novaStrana
            // class.
            StringBuilder sb = new StringBuilder();
            sb.Append(m_Hlavicka(ubl, nsm, bDobropis));
            sb.Append(m_Strany(ubl, nsm));
            sb.Append(m_Riadky(ubl, nsm, bDobropis, sMena));
            sb.Append(m_PoplatkyDokladu(ubl, nsm, sMena));
            sb.Append(m_Sumy(ubl, nsm, sMena));
            sb.Append(m_PlatbaQr(ubl, nsm));
            sb.Append(m_Poznamky(ubl, nsm));
            sb.Append(m_Prilohy(ubl, nsm));
            sb.Append(m_StranaSarze(ubl, nsm, bDobropis));
            sb.Append(m_StranaDodavky(ubl, nsm, bDobropis));

            // The window title joins the kind taken from the root element with the document
            // number. The specification summary is already HTML and goes into the footer
            // unescaped, because m_Specifikacia escapes its own parts.
            return m_Stranka(
                (bDobropis ? "Dobropis " : "Faktúra ") + m_H(ubl, nsm, "cbc:ID"),
                sb.ToString(),
                a_sPopisZdroja,
                m_Specifikacia(ubl, nsm));
        }

        /// <summary>
        /// The large heading uses m_NazovTypu, which falls back to the root kind for unknown codes,
        /// while the small type line shows the raw code plus m_PopisTypu, which is empty for
        /// unknown codes. Example: code 384 gives the heading "OPRAVNÁ FAKTÚRA" and the small text
        /// "Typ dokladu 384 – opravná faktúra".
        /// </summary>
        private static string m_Hlavicka(XmlNode a_ubl, XmlNamespaceManager a_nsm, bool a_bDobropis)
        {
            string sTyp = m_H(a_ubl, a_nsm, a_bDobropis ? "cbc:CreditNoteTypeCode" : "cbc:InvoiceTypeCode");

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='hlavicka'>");

            sb.Append("<div class='nadpis'>");
            sb.Append("<span class='co'>").Append(m_NazovTypu(sTyp, a_bDobropis)).Append(" – daňový doklad</span>");
            string sCis = m_H(a_ubl, a_nsm, "cbc:ID");
            if (sCis.Length > 0)
            {
                sb.Append("<span class='cislo'> číslo: ").Append(m_Esc(sCis)).Append("</span>");
            }
            if (sTyp.Length > 0)
            {
                sb.Append("<span class='kod'>")
                  .Append(m_Esc("Typ dokladu " + sTyp + m_PopisTypu(sTyp)))
                  .Append("</span>");
            }
            sb.Append("</div>");

            // The three dates sit in one fixed-layout table row, so the middle one stays centred
            // whatever the lengths; m_BunkaDatum always emits a cell, so an empty date still keeps
            // its third of the width.
            sb.Append("<table class='datumy'><tr>");
            sb.Append(m_BunkaDatum("Dátum vyhotovenia", m_Datum(m_H(a_ubl, a_nsm, "cbc:IssueDate")), "vlavo"));
            // The delivery date is taken from Delivery/ActualDeliveryDate and, when that is empty,
            // from TaxPointDate. Each date passes through m_Datum, so it prints in the Windows
            // user's short date format, or as raw text when it cannot be parsed.
            sb.Append(m_BunkaDatum("Dátum dodania",
                m_Datum(m_Prve(m_H(a_ubl, a_nsm, "cac:Delivery/cbc:ActualDeliveryDate"),
                               m_H(a_ubl, a_nsm, "cbc:TaxPointDate"))), "stred"));
            sb.Append(m_BunkaDatum("Dátum splatnosti", m_Datum(m_H(a_ubl, a_nsm, "cbc:DueDate")), "vpravo"));
            sb.Append("</tr></table>");

            sb.Append("<div class='pasik'>");
            // m_Pole returns nothing for an empty buyer reference, so the strip below the dates
            // then stays empty instead of showing a bare label.
            sb.Append(m_Pole("Referencia odberateľa", m_H(a_ubl, a_nsm, "cbc:BuyerReference")));
            sb.Append("</div>");

            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Kultura podla LCID pouzivatela Windows; ak sa neda vytvorit, aktualna kultura.
        /// </summary>
        private static CultureInfo m_KulturaWindows()
        {
            // Any exception while building the culture, such as an LCID that .NET does not know,
            // falls back to the thread's current culture, so date formatting has a culture even on
            // unusual systems.
            try
            {
                return new CultureInfo((int)GetUserDefaultLCID());
            }
            catch
            {
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Tries the ISO form yyyy-MM-dd, then the compact yyyyMMdd, then a general invariant
        /// parse; the first success is printed with the short date pattern of i_clsWin. Text that
        /// none of them accepts is returned trimmed but otherwise unchanged, so odd values still
        /// show. Null or empty gives empty text, which callers treat as "leave the field out".
        /// </summary>
        private static string m_Datum(string a_sHodnota)
        {
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return "";
            }

            string s = a_sHodnota.Trim();
            // XML tvar je yyyy-MM-dd (EN 16931), tlac je podla kultury Windows.
            DateTime dDatum;
            if (DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out dDatum)
                || DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture,
                                          DateTimeStyles.None, out dDatum)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture,
                                     DateTimeStyles.None, out dDatum))
            {
                return dDatum.ToString("d", i_clsWin);
            }
            return s;
        }

        /// <summary>
        /// Returns nothing for an empty value, so optional header fields vanish instead of showing
        /// a label without data. Both label and value are escaped, and a colon follows the label.
        /// </summary>
        private static string m_Pole(string a_sKluc, string a_sHodnota)
        {
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return "";
            }
            return "<div class='pole'><span class='k'>" + m_Esc(a_sKluc) + ":</span> <span class='v'>" + m_Esc(a_sHodnota) + "</span></div>";
        }

        private static string m_PoleDatum(string a_sKluc, string a_sHodnota, string a_sTrieda)
        {
            string s = string.IsNullOrEmpty(a_sHodnota) ? ""
                     : "<span class='k'>" + m_Esc(a_sKluc) + ":</span> <span class='v'>" + m_Esc(a_sHodnota) + "</span>";
            return "<div class='pole " + a_sTrieda + "'>" + s + "</div>";
        }

        /// <summary>
        /// Unlike m_Pole, this always returns a cell: dropping one would shift the remaining dates
        /// out of their left, centre and right positions in the fixed table.
        /// </summary>
        private static string m_BunkaDatum(string a_sKluc, string a_sHodnota, string a_sTrieda)
        {
            // Prazdna bunka dostane &#160;, aby drzala vysku.
            string s = string.IsNullOrEmpty(a_sHodnota) ? "&#160;"
                     : "<span class='k'>" + m_Esc(a_sKluc) + ":</span> <span class='v'>" + m_Esc(a_sHodnota) + "</span>";
            return "<td class='" + a_sTrieda + "'>" + s + "</td>";
        }

        /// <summary>
        /// Both boxes come from m_Strana. The supplier box also gets the payment account rows and
        /// the despatch subsection; the customer box gets no payment rows and the delivery
        /// subsection instead.
        /// </summary>
        private static string m_Strany(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            return "<div class='strany'>"
                 + m_Strana(a_ubl, a_nsm, "Dodávateľ",
                         "cac:AccountingSupplierParty/cac:Party", m_PlatbaRiadky(a_ubl, a_nsm),
                         m_Odoslanie(a_ubl, a_nsm))
                 + m_Strana(a_ubl, a_nsm, "Odberateľ",
                         "cac:AccountingCustomerParty/cac:Party", "",
                         m_Dodanie(a_ubl, a_nsm))
                 + "</div>";
        }

        /// <summary>
        /// Odoslanie tovaru (Despatch) pod dodavatelom: miesto, datum, a nazov a adresa
        /// odosielatela, ak sa lisia od dodavatela.
        /// </summary>
        private static string m_Odoslanie(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // Without a Delivery/Despatch element the subsection is omitted at once; every value
            // below is read relative to that node, except the supplier data used for comparison.
            XmlNode oOse = m_Uzol(a_ubl, a_nsm, "cac:Delivery/cac:Despatch");
            if (oOse == null)
            {
                return "";
            }

            // The location ID keeps its scheme through m_SchemaHodnota, so the printed place shows
            // which identifier scheme it belongs to.
            string sGln   = m_SchemaHodnota(m_Uzol(oOse, a_nsm, "cac:DespatchLocation/cbc:ID"));
            string sNazov = m_H(oOse, a_nsm, "cac:DespatchParty/cac:PartyName/cbc:Name");
            string sKdy   = m_H(oOse, a_nsm, "cbc:ActualDespatchDate");

            // Adresa iba ked je ina ako adresa dodavatela.
            string sAd     = m_Uzol(oOse, a_nsm, "cac:DespatchLocation/cac:Address") != null
                           ? "cac:DespatchLocation/cac:Address" : "cac:DespatchAddress";
            // The address is taken from DespatchLocation/Address when that node exists, otherwise
            // from DespatchAddress. It and the supplier's postal address are reduced to comparison
            // keys, so differences only in spaces, tabs or letter case do not count as another
            // address.
            string sOdose  = m_KlucAdresy(oOse, a_nsm, sAd);
            string sSablona = m_KlucAdresy(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PostalAddress");
            bool bAdresa   = sOdose.Length > 0 && sOdose != sSablona;

            // Nazov iba ked je iny ako nazov dodavatela.
            string sNazovSablona = m_Prve(m_H(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"),
                                          m_H(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PartyName/cbc:Name"));
            // The despatch party name is compared, ignoring case, with the supplier's registration
            // name or, when that is empty, its trade name; only a different name is printed.
            bool bNazovInyAkoVHlavicke = sNazov.Length > 0 && !string.Equals(sNazov, sNazovSablona, StringComparison.OrdinalIgnoreCase);

            // The subsection is dropped when it would only repeat the supplier: no different
            // address, no different name, no location ID and no despatch date.
            if (!bAdresa && !bNazovInyAkoVHlavicke && sGln.Length == 0 && sKdy.Length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='podsekcia'><div class='titul'>Odosielacia adresa</div>");
            if (bNazovInyAkoVHlavicke)
            {
                sb.Append("<div class='meno maly'>").Append(m_Esc(sNazov)).Append("</div>");
            }
            if (bAdresa)
            {
                sb.Append(m_Adresa(oOse, a_nsm, sAd));
            }
            // The place and date rows go through m_Dvojica, so each one disappears when empty even
            // though the subsection itself is shown for another reason.
            sb.Append("<table class='udaje'>");
            sb.Append(m_Dvojica("Miesto odoslania", sGln));
            sb.Append(m_Dvojica("Dátum odoslania", m_Datum(sKdy)));
            sb.Append("</table>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Dodacie miesto pod odberatelom: nazov a adresa, ak sa lisia od odberatela, a GLN.
        /// </summary>
        private static string m_Dodanie(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // Mirrors m_Odoslanie for the customer: the address is read only from
            // DeliveryLocation/Address and there is no date row. Example: a delivery address equal
            // to the customer's postal address, the same name and no location ID give empty text
            // and no subsection.
            XmlNode oOd = m_Uzol(a_ubl, a_nsm, "cac:Delivery");
            if (oOd == null)
            {
                return "";
            }

            string sAdresa   = m_KlucAdresy(oOd, a_nsm, "cac:DeliveryLocation/cac:Address");
            string sSablona  = m_KlucAdresy(a_ubl, a_nsm, "cac:AccountingCustomerParty/cac:Party/cac:PostalAddress");
            string sGln      = m_SchemaHodnota(m_Uzol(oOd, a_nsm, "cac:DeliveryLocation/cbc:ID"));
            string sNazov    = m_H(oOd, a_nsm, "cac:DeliveryParty/cac:PartyName/cbc:Name");
            string sNazovSablona = m_Prve(m_H(a_ubl, a_nsm, "cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"),
                                          m_H(a_ubl, a_nsm, "cac:AccountingCustomerParty/cac:Party/cac:PartyName/cbc:Name"));
            bool bAdresa     = sAdresa.Length > 0 && sAdresa != sSablona;
            bool bNazov      = sNazov.Length > 0 && !string.Equals(sNazov, sNazovSablona, StringComparison.OrdinalIgnoreCase);

            if (!bAdresa && !bNazov && sGln.Length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='podsekcia'><div class='titul'>Dodacia adresa</div>");
            if (bNazov)
            {
                sb.Append("<div class='meno maly'>").Append(m_Esc(sNazov)).Append("</div>");
            }
            if (bAdresa)
            {
                sb.Append(m_Adresa(oOd, a_nsm, "cac:DeliveryLocation/cac:Address"));
            }
            sb.Append("<table class='udaje'>");
            sb.Append(m_Dvojica("Dodacie miesto", sGln));
            sb.Append("</table>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// a_sKoren is the XPath to the party element. A missing party still yields a box with its
        /// title and a dash, so both boxes always stand side by side. a_sPlatba and a_sSklad are
        /// ready HTML and are inserted unescaped.
        /// </summary>
        private static string m_Strana(XmlNode a_ubl, XmlNamespaceManager a_nsm,
                                       string a_sTitul, string a_sKoren, string a_sPlatba, string a_sSklad)
        {
            XmlNode o = m_Uzol(a_ubl, a_nsm, a_sKoren);

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='strana'><div class='titul'>").Append(a_sTitul).Append("</div>");

            if (o == null)
            {
                sb.Append("<div class='nic'>—</div></div>");
                return sb.ToString();
            }

            // The legal registration name is preferred and the trade name is the fallback, the
            // same order m_Odoslanie and m_Dodanie use for their comparisons.
            string sMeno = m_Prve(m_H(o, a_nsm, "cac:PartyLegalEntity/cbc:RegistrationName"),
                                  m_H(o, a_nsm, "cac:PartyName/cbc:Name"));
            sb.Append("<div class='meno'>").Append(m_Esc(sMeno)).Append("</div>");
            sb.Append(m_Adresa(o, a_nsm, "cac:PostalAddress"));

            // The endpoint is formatted with its scheme, printed as the electronic address and
            // also passed to m_Identifikatory, so an identifier equal to it is not listed twice.
            string sEl = m_SchemaHodnota(m_Uzol(o, a_nsm, "cbc:EndpointID"));

            sb.Append("<table class='udaje'>");
            sb.Append(m_Dvojica("IČO", m_H(o, a_nsm, "cac:PartyLegalEntity/cbc:CompanyID")));
            sb.Append(m_Dvojica("IČ DPH", m_H(o, a_nsm, "cac:PartyTaxScheme/cbc:CompanyID")));
            sb.Append(m_Dvojica("Elektronická adresa", sEl));
            sb.Append(m_Identifikatory(o, a_nsm, sEl));
            // Payment rows are table rows, so they must be appended inside the udaje table; here
            // they land between the identifiers and the contact rows.
            sb.Append(a_sPlatba ?? "");
            sb.Append(m_Dvojica("Kontakt", m_H(o, a_nsm, "cac:Contact/cbc:Name")));
            sb.Append(m_Dvojica("Telefón", m_H(o, a_nsm, "cac:Contact/cbc:Telephone")));
            sb.Append(m_Dvojica("E-mail", m_H(o, a_nsm, "cac:Contact/cbc:ElectronicMail")));
            sb.Append("</table>");

            // CompanyLegalForm is printed as a small line below the table, and only when present.
            string sZapis = m_H(o, a_nsm, "cac:PartyLegalEntity/cbc:CompanyLegalForm");
            if (sZapis.Length > 0)
            {
                sb.Append("<div class='zapis'>").Append(m_Esc(sZapis)).Append("</div>");
            }

            sb.Append(a_sSklad ?? "");

            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Identifikatory PartyIdentification okrem prazdnych a okrem tych, ktore sa
        /// zhoduju s elektronickou adresou.
        /// </summary>
        private static string m_Identifikatory(XmlNode a_strana, XmlNamespaceManager a_nsm, string a_sElAdresa)
        {
            // Each ID is formatted with m_SchemaHodnota exactly as the electronic address is, so
            // the duplicate test compares like with like. Example: an endpoint and an identifier
            // with the same scheme and the same value produce the same text, ignoring case, and
            // the identifier is skipped.
            XmlNodeList oListy = m_Uzly(a_strana, a_nsm, "cac:PartyIdentification/cbc:ID");
            if (oListy == null || oListy.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int nPocet = 0;
            foreach (XmlNode oNode in oListy)
            {
                string sHod = m_SchemaHodnota(oNode);
                if (sHod.Length == 0 || string.Equals(sHod, a_sElAdresa, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Remaining IDs share one cell separated by line breaks; the label is singular for
                // one and plural for more, so two remaining IDs are shown under "Identifikátory".
                if (nPocet > 0)
                {
                    sb.Append("<br>");
                }
                sb.Append(m_Esc(sHod));
                nPocet++;
            }
            if (nPocet == 0)
            {
                return "";
            }
            // The joined markup was escaped item by item, so it goes through m_DvojicaHtml, which
            // does not escape again and keeps the line breaks.
            return m_DvojicaHtml(nPocet == 1 ? "Identifikátor" : "Identifikátory", sb.ToString());
        }

        /// <summary>
        /// Builds up to four lines: street, additional street, postal code with city, and country
        /// code. Missing parts are dropped; postal code and city are joined with a space and
        /// trimmed, so either one alone still makes a line. A missing node or no parts at all gives
        /// empty text.
        /// </summary>
        private static string m_Adresa(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
        {
            XmlNode a = m_Uzol(a_koren, a_nsm, a_sCesta);
            if (a == null)
            {
                return "";
            }

            List<string> lst = new List<string>();
            m_PridajAk(lst, m_H(a, a_nsm, "cbc:StreetName"));
            m_PridajAk(lst, m_H(a, a_nsm, "cbc:AdditionalStreetName"));
            string sPsc = m_H(a, a_nsm, "cbc:PostalZone");
            string sMesto = m_H(a, a_nsm, "cbc:CityName");
            m_PridajAk(lst, (sPsc + " " + sMesto).Trim());
            m_PridajAk(lst, m_H(a, a_nsm, "cac:Country/cbc:IdentificationCode"));

            if (lst.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder("<div class='adresa'>");
            for (int i = 0; i < lst.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append("<br>");
                }
                sb.Append(m_Esc(lst[i]));
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// One group of rows per PaymentMeans, in document order; with two means the labels simply
        /// repeat. Each empty value drops its own row through m_Dvojica, and no PaymentMeans gives
        /// empty text.
        /// </summary>
        private static string m_PlatbaRiadky(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            XmlNodeList zoznam = m_Uzly(a_ubl, a_nsm, "cac:PaymentMeans");
            if (zoznam == null || zoznam.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            foreach (XmlNode c in zoznam)
            {
                sb.Append(m_Dvojica("IBAN", m_H(c, a_nsm, "cac:PayeeFinancialAccount/cbc:ID")));
                sb.Append(m_Dvojica("Názov účtu", m_H(c, a_nsm, "cac:PayeeFinancialAccount/cbc:Name")));
                sb.Append(m_Dvojica("BIC", m_H(c, a_nsm, "cac:PayeeFinancialAccount/cac:FinancialInstitutionBranch/cbc:ID")));
                sb.Append(m_Dvojica("Variabilný symbol", m_H(c, a_nsm, "cbc:PaymentID")));
            }
            return sb.ToString();
        }

        /// <summary>QR kod pre zaplatenie (Pay by square).</summary>
        private static string m_PlatbaQr(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // The SVG comes from PayBySquare.m_SvgZXml. A failure there becomes a note in its own
            // block, so the rest of the page still renders; an empty result means no payment block
            // at all.
            string sQr;
            try
            {
                sQr = PayBySquare.m_SvgZXml(a_ubl, a_nsm, 3);
            }
            catch (Exception x)
            {
                return "<div class='blok'><div class='titul'>Platba QR kódom</div>"
                     + "<div class='nic'>kód sa nepodarilo vytvoriť: " + m_Esc(x.Message) + "</div></div>";
            }
            if (sQr.Length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='blok qrBlok'>")
              .Append("<div class='titul'>Zaplatiť</div>")
              .Append("<div class='qrRiadok'><div class='qrObr'>").Append(sQr).Append("</div>")
              .Append("<div class='qrUdaje'>");
            // The text beside the code reads the first PaymentMeans for IBAN and variable symbol,
            // the document due date, and the payable amount followed by the currency code.
            sb.Append("<table class='qrTab'>");
            sb.Append(m_Dvojica("IBAN",        m_H(a_ubl, a_nsm, "cac:PaymentMeans/cac:PayeeFinancialAccount/cbc:ID")));
            sb.Append(m_Dvojica("Variabilný symbol", m_H(a_ubl, a_nsm, "cac:PaymentMeans/cbc:PaymentID")));
            sb.Append(m_Dvojica("Splatnosť",   m_Datum(m_H(a_ubl, a_nsm, "cbc:DueDate"))));
            sb.Append(m_Dvojica("Suma",        m_H(a_ubl, a_nsm, "cac:LegalMonetaryTotal/cbc:PayableAmount") + " "
                                             + m_H(a_ubl, a_nsm, "cbc:DocumentCurrencyCode")));
            sb.Append("</table>");
            sb.Append("<div class='drobne'>Pay by square</div>");
            sb.Append("</div></div></div>");
            return sb.ToString();
        }

        private static string m_Riadky(XmlNode a_ubl, XmlNamespaceManager a_nsm, bool a_bDobropis, string a_sMena)
        {
            // Line and quantity element names depend on the document kind; the same pair of names
            // is chosen again in m_StranaKodov and m_StranaDodavky.
            string sCesta = a_bDobropis ? "cac:CreditNoteLine" : "cac:InvoiceLine";
            string sMnoz  = a_bDobropis ? "cbc:CreditedQuantity" : "cbc:InvoicedQuantity";

            XmlNodeList zoznam = m_Uzly(a_ubl, a_nsm, sCesta);
            // A document without lines still gets a block with a note, unlike most sections, which
            // vanish entirely when their data is missing.
            if (zoznam == null || zoznam.Count == 0)
            {
                return "<div class='blok'><div class='titul'>Položky</div><div class='nic'>doklad nemá riadky</div></div>";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='blok'><div class='titul'>Fakturujeme Vám</div>");
            // Polozky ako bloky - nazov v plnej sirke a stlpce s cislami pod nim.
            sb.Append("<div class='polozkyZoz'>");

            // bIdeDph records whether any line got a computed gross amount, so the explanation
            // below is printed once and only when needed. nPoradie is the position printed before
            // each name, starting at 1.
            bool bIdeDph = false;
            int nPoradie = 0;

            foreach (XmlNode r in zoznam)
            {
                nPoradie++;

                XmlNode o = m_Uzol(r, a_nsm, "cac:Item");

                StringBuilder sbNazov = new StringBuilder();
                // The name falls back to Description. A line without Item leaves o null, and m_H
                // then returns empty strings, so the item still renders with blank fields.
                sbNazov.Append("<div class='nazov'>").Append(m_Esc(m_Prve(m_H(o, a_nsm, "cbc:Name"), m_H(o, a_nsm, "cbc:Description")))).Append("</div>");

                List<string[]> lstStripa = new List<string[]>();
                // Accepting both the position and the position minus one hides IDs numbered from 1
                // as well as from 0. Example: the third line with ID "3" or "2" shows no ID, while
                // ID "10" is shown as a short value.
                string sIdRiadka = m_H(r, a_nsm, "cbc:ID");
                // ID riadka len ked sa lisi od poradia riadka.
                if (sIdRiadka.Length > 0
                    && sIdRiadka != nPoradie.ToString(CultureInfo.InvariantCulture)
                    && sIdRiadka != (nPoradie - 1).ToString(CultureInfo.InvariantCulture))
                {
                    m_Kratky(lstStripa, "ID riadka", sIdRiadka);
                }

                // Kod dodavatela ide do stlpca Kod; ak chyba, je tam EAN a kod dodavatela sa neopakuje.
                string sKdDod = m_H(o, a_nsm, "cac:SellersItemIdentification/cbc:ID");
                // The code column shows the seller's item ID, or the standard item ID when the
                // seller's is empty.
                string sKod   = m_Prve(sKdDod, m_H(o, a_nsm, "cac:StandardItemIdentification/cbc:ID"));
                if (!string.Equals(sKdDod, sKod, StringComparison.Ordinal))
                {
                    m_Kratky(lstStripa, "Kód dodávateľa", sKdDod);
                }
                // Each m_Kratky call adds a label and value only when the value is not empty.
                // Named properties come from AdditionalItemProperty by exact Name through
                // m_Vlastnost, which takes the first match; the date values are converted to the
                // Windows date format first.
                m_Kratky(lstStripa, "Kód odberateľa",    m_H(o, a_nsm, "cac:BuyersItemIdentification/cbc:ID"));
                m_Kratky(lstStripa, "Značka",            m_H(o, a_nsm, "cbc:BrandName"));
                m_Kratky(lstStripa, "Dodací list",       m_Vlastnost(o, a_nsm, "delivery_note_number"));
                m_Kratky(lstStripa, "Dátum DL",          m_Datum(m_Vlastnost(o, a_nsm, "delivery_note_date")));
                m_Kratky(lstStripa, "Dodané",            m_Datum(m_Vlastnost(o, a_nsm, "delivery_date")));
                m_Kratky(lstStripa, "Objednávka",        m_Vlastnost(o, a_nsm, "buyer_order_number"));
                m_Kratky(lstStripa, "Zákazka",           m_Vlastnost(o, a_nsm, "supplier_order_number"));
                m_Kratky(lstStripa, "Dátum výroby",      m_Datum(m_Vlastnost(o, a_nsm, "manufacture_date")));

                StringBuilder sbDet = new StringBuilder();
                // m_DvaRiadky turns the collected short values into a two-row table, or into a
                // single text line when only one value exists.
                m_DvaRiadky(sbDet, lstStripa);

                // The description is printed only when it is not identical to Name, and the line
                // note is read from the invoice line, not from the item.
                m_Doplnok(sbDet, "Popis",      m_H(o, a_nsm, "cbc:Description"), m_H(o, a_nsm, "cbc:Name"));
                m_Doplnok(sbDet, "Doplňujúce", m_H(o, a_nsm, "cbc:AdditionalInformation"), null);
                m_Doplnok(sbDet, "Poznámka",   m_H(r, a_nsm, "cbc:Note"), null);

                // The standard item ID is also drawn as a barcode by CiarovyKod.m_Vyber below the
                // details.
                string sCiarkod = m_H(o, a_nsm, "cac:StandardItemIdentification/cbc:ID");
                if (sCiarkod.Length > 0)
                {
                    sbDet.Append("<div class='kod'>").Append(CiarovyKod.m_Vyber(sCiarkod, 30)).Append("</div>");
                }

                // A negative line amount marks the item with the zaloha class, which the style
                // sheet draws with its own background and italics.
                bool je_zaporna = m_JeZaporna(m_H(r, a_nsm, "cbc:LineExtensionAmount"));

                sb.Append(je_zaporna ? "<div class='pol zaloha'>" : "<div class='pol'>");
                sb.Append("<div class='polHlava'><span class='polC'>").Append(nPoradie.ToString(CultureInfo.InvariantCulture))
                  .Append("</span>")
                  .Append(sbNazov).Append("</div>");

                // The nine m_Stlpec calls match the nine widths in i_asSirky. Empty values in the
                // middle stay as blank cells so columns line up across items; m_Mriezka trims only
                // empty columns at the end.
                List<string[]> lstStlpce = new List<string[]>();
                m_Stlpec(lstStlpce, "Kód",                 sKod, false);
                m_Stlpec(lstStlpce, "Množstvo",            m_H(r, a_nsm, sMnoz), true);
                // The unit is read from the unitCode attribute of the quantity element and mapped
                // to a short Slovak name by m_Mj.
                m_Stlpec(lstStlpce, "MJ",                  m_Mj(m_Atribut(r, a_nsm, sMnoz, "unitCode")), false);

                // Cena pred zlavou, za nou zlava a cena po zlave.
                string sCenaRaw = m_H(r, a_nsm, "cac:Price/cbc:PriceAmount");
                string sPredHlav, sPredVal;
                // m_CenaPredAZlava returns the price before allowances and fills the header and
                // value of the discount column. Example: PriceAmount 9.00 and one price allowance
                // with BaseAmount 10.00, Amount 1.00 and no multiplier give unit price 10.00,
                // header "Zľava" and a value of 10 %.
                string sJCena = m_CenaPredAZlava(r, a_nsm, sCenaRaw, out sPredHlav, out sPredVal);

                m_Stlpec(lstStlpce, "J. cena bez DPH",     sJCena, true);
                m_Stlpec(lstStlpce, sPredHlav,             sPredVal, true);

                // The after-discount column is filled only when a discount value exists and the
                // price before differs from PriceAmount; in the example above it shows 9.00.
                // Otherwise label and value are empty, which keeps the slot for alignment.
                bool bPoZlave = sPredVal.Length > 0 && !string.Equals(sJCena, sCenaRaw, StringComparison.Ordinal);
                m_Stlpec(lstStlpce, bPoZlave ? "J. cena po" : "", bPoZlave ? sCenaRaw : "", true);

                string sLine = m_H(r, a_nsm, "cbc:LineExtensionAmount");
                m_Stlpec(lstStlpce, "Celkom bez DPH",      sLine, true);

                // The rate comes from the item's ClassifiedTaxCategory. m_SDanou derives the gross
                // from the line amount and that rate and yields empty text when either does not
                // parse, which lets the last column drop.
                m_Stlpec(lstStlpce, "DPH %",               m_H(r, a_nsm, "cac:Item/cac:ClassifiedTaxCategory/cbc:Percent"), true);
                string sPoDph = m_SDanou(sLine, m_H(r, a_nsm, "cac:Item/cac:ClassifiedTaxCategory/cbc:Percent"));

                if (sPoDph.Length > 0) { bIdeDph = true; }
                m_Stlpec(lstStlpce, "Celkom s DPH", sPoDph, true);

                // The number grid is appended before the details block, so the numbers sit
                // directly under the name line.
                m_Mriezka(sb, lstStlpce);

                if (sbDet.Length > 0)
                {
                    sb.Append("<div class='polDet'>").Append(sbDet).Append("</div>");
                }
                sb.Append("</div>");
            }

            sb.Append("</div>");
            if (bIdeDph)
            {
                sb.Append("<div class='nic'>„Celkom s DPH“ sa v elektronickej faktúre "
                        + "pri položke neuvádza - je dopočítané z celkom bez DPH a sadzby "
                        + "DPH, zaokrúhlené na 2 desatinné miesta.</div>");
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Celkom s DPH z celkom bez DPH a sadzby DPH, zaokruhlene na 2 desatinne miesta.
        /// </summary>
        private static string m_SDanou(string a_sZaklad, string a_sPercent)
        {
            // Both inputs are parsed with the invariant culture and NumberStyles.Any, so a dot is
            // the decimal separator. The result is base × (1 + rate/100), rounded half away from
            // zero to two places and printed with a dot. Example: 33.33 at rate 20 gives 39.996,
            // printed "40.00"; 100 at rate 10 gives "110.00".
            decimal dZaklad;
            if (!decimal.TryParse((a_sZaklad ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out dZaklad))
            {
                return "";
            }
            decimal dPercent;
            if (!decimal.TryParse((a_sPercent ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out dPercent))
            {
                return "";
            }
            decimal d = Math.Round(dZaklad * (1m + dPercent / 100m), 2, MidpointRounding.AwayFromZero);
            return d.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty or unparseable text counts as not negative, and so does zero; only a parsed value
        /// below zero returns true.
        /// </summary>
        private static bool m_JeZaporna(string a_s)
        {
            decimal d;
            return decimal.TryParse((a_s ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) && d < 0m;
        }

        // ------------------------------------------------------------ stlpce polozky

        /// <summary>
        /// Kratky udaj polozky (popis a hodnota); prazdna hodnota sa nepridava.
        /// </summary>
        private static void m_Kratky(List<string[]> a_lst, string a_sPopis, string a_sHodnota)
        {
            // Each entry is a two-element array, label then value, which m_DvaRiadky later reads
            // by position.
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return;
            }
            a_lst.Add(new string[] { a_sPopis, a_sHodnota });
        }

        /// <summary>
        /// Stlpec mriezky cisel polozky. a_bVpravo: cislo zarovnane doprava.
        /// </summary>
        private static void m_Stlpec(List<string[]> a_lst, string a_sPopis, string a_sHodnota, bool a_bVpravo)
        {
            // Unlike m_Kratky, empty values are kept, because a column's position in the grid
            // matters. The third element is the CSS class, "r" for right alignment or empty.
            a_lst.Add(new string[] { a_sPopis ?? "", a_sHodnota ?? "", a_bVpravo ? "r" : "" });
        }

        /// <summary>
        /// Mriezka cisel polozky - riadok popiskov a pod nim riadok hodnot, s pevnymi
        /// sirkami stlpcov. Prazdne stlpce na konci sa vynechaju.
        /// </summary>
        private static void m_Mriezka(StringBuilder a_sb, List<string[]> a_lst)
        {
            // Trailing columns whose value is empty are cut from the end. Example: with no tax
            // rate and therefore no computed gross, the last two columns vanish and seven remain;
            // an item with no values at all gets no grid.
            int nPocet = a_lst.Count;
            while (nPocet > 0 && a_lst[nPocet - 1][1].Length == 0)
            {
                nPocet--;
            }
            if (nPocet == 0)
            {
                return;
            }

            a_sb.Append("<table class='cisla'><colgroup>");
            for (int i = 0; i < nPocet; i++)
            {
                // Widths come from i_asSirky by position, and an index beyond its nine entries
                // gets 10%. The colgroup together with the fixed table layout in the style sheet
                // keeps each column at the same horizontal place on every item.
                a_sb.Append("<col style='width:").Append(i < i_asSirky.Length ? i_asSirky[i] : "10%").Append("'>");
            }
            a_sb.Append("</colgroup><tr class='hlav'>");
            for (int i = 0; i < nPocet; i++)
            {
                // The label row and the value row use the same alignment class per column, so each
                // label sits above its number; both rows are escaped.
                a_sb.Append("<td class='").Append(a_lst[i][2]).Append("'>").Append(m_Esc(a_lst[i][0])).Append("</td>");
            }
            a_sb.Append("</tr><tr>");
            for (int i = 0; i < nPocet; i++)
            {
                a_sb.Append("<td class='").Append(a_lst[i][2]).Append("'>").Append(m_Esc(a_lst[i][1])).Append("</td>");
            }
            a_sb.Append("</tr></table>");
        }

        /// <summary>
        /// Kratke udaje polozky: riadok popiskov a pod nim riadok hodnot. Jediny udaj
        /// ide ako doplnok.
        /// </summary>
        private static void m_DvaRiadky(StringBuilder a_sb, List<string[]> a_lst)
        {
            // Two or more values become a table with a row of labels over a row of values; exactly
            // one becomes a plain "label: value" line through m_Doplnok; none writes nothing.
            if (a_lst.Count == 0)
            {
                return;
            }
            if (a_lst.Count != 1)
            {
                a_sb.Append("<table class='doplnkyTab'><tr class='hlav'>");
                foreach (string[] p in a_lst) { a_sb.Append("<td>").Append(m_Esc(p[0])).Append("</td>"); }
                a_sb.Append("</tr><tr>");
                foreach (string[] h in a_lst) { a_sb.Append("<td>").Append(m_Esc(h[1])).Append("</td>"); }
                a_sb.Append("</tr></table>");
                return;
            }
            m_Doplnok(a_sb, a_lst[0][0], a_lst[0][1], null);
        }


        /// <summary>
        /// Hodnota dodatocnej vlastnosti polozky (cac:AdditionalItemProperty)
        /// podla Name. Prazdny retazec ak taka neexistuje.
        /// </summary>
        private static string m_Vlastnost(XmlNode a_item, XmlNamespaceManager a_nsm, string a_sMeno)
        {
            // The Name is matched exactly and case-sensitively, and the first match wins; later
            // properties with the same Name are ignored here, which is why m_Vlastnosti exists. A
            // null item gives empty text.
            if (a_item == null)
            {
                return "";
            }
            foreach (XmlNode oVl in m_Uzly(a_item, a_nsm, "cac:AdditionalItemProperty"))
            {
                if (string.Equals(m_H(oVl, a_nsm, "cbc:Name"), a_sMeno, StringComparison.Ordinal))
                {
                    return m_H(oVl, a_nsm, "cbc:Value");
                }
            }
            return "";
        }

        /// <summary>
        /// Vsetky hodnoty dodatocnych vlastnosti polozky s danym Name, v poradi,
        /// v akom su v XML. Prazdny zoznam ak taka neexistuje.
        /// </summary>
        private static List<string> m_Vlastnosti(XmlNode a_item, XmlNamespaceManager a_nsm, string a_sMeno)
        {
            // Empty values are kept in the list, so positions stay paired between two lists read
            // from the same item, such as batch numbers and expiry dates.
            List<string> lst = new List<string>();
            if (a_item == null)
            {
                return lst;
            }
            foreach (XmlNode oVl in m_Uzly(a_item, a_nsm, "cac:AdditionalItemProperty"))
            {
                if (string.Equals(m_H(oVl, a_nsm, "cbc:Name"), a_sMeno, StringComparison.Ordinal))
                {
                    lst.Add(m_H(oVl, a_nsm, "cbc:Value"));
                }
            }
            return lst;
        }

        // ----------------------------------------- sarze a serie v UBL

        /// <summary>
        /// Sarze a seriove cisla poloziek, kazde na novej strane. Prazdny retazec ak nijake nie su.
        /// </summary>
        private static string m_StranaSarze(XmlNode a_ubl, XmlNamespaceManager a_nsm, bool a_bDobropis)
        {
            // Builds two separate page sections from the same lines: batch numbers paired with
            // expiry dates, and serial numbers without dates. Each one is empty when no line
            // carries that property, and the two are simply concatenated.
            return m_StranaKodov(a_ubl, a_nsm, a_bDobropis,
                    "batch_number", "expiry_date",
                    "Šarže", "šarža",
                    "V poradí, v akom sú v doklade. Dátum expirácie je priradený podľa poradia — "
                  + "väzbu na konkrétnu šaržu formát neprenáša.")
                 + m_StranaKodov(a_ubl, a_nsm, a_bDobropis,
                    "serial_number", null,
                    "Sériové čísla", "sériové číslo",
                    "V poradí, v akom sú v doklade.");
        }

        /// <summary>
        /// Strana ciarovych kodov z danej vlastnosti poloziek, po polozkach.
        /// </summary>
        private static string m_StranaKodov(XmlNode a_ubl, XmlNamespaceManager a_nsm, bool a_bDobropis,
                                            string a_sVlastnost, string a_sVlastnostDatum,
                                            string a_sTitul, string a_sPopis, string a_sDrobne)
        {
            // Walks every document line, skips lines without Item or without any value for the
            // property, and writes a header with line ID, name and seller code followed by one
            // barcode per value. nPocet counts contributing lines; zero means the whole section is
            // omitted.
            string sCestaRiadky = a_bDobropis ? "cac:CreditNoteLine" : "cac:InvoiceLine";

            StringBuilder sb = new StringBuilder();
            int nPocet = 0;

            foreach (XmlNode r in m_Uzly(a_ubl, a_nsm, sCestaRiadky))
            {
                XmlNode item = m_Uzol(r, a_nsm, "cac:Item");
                if (item == null)
                {
                    continue;
                }

                List<string> kody = m_Vlastnosti(item, a_nsm, a_sVlastnost);
                if (kody.Count == 0)
                {
                    continue;
                }

                // A null a_sVlastnostDatum means the property has no dates; m_KodyDoBloku then
                // prints codes without a date caption and no leftover date entries.
                List<string> daty = a_sVlastnostDatum == null ? null
                                  : m_Vlastnosti(item, a_nsm, a_sVlastnostDatum);
                nPocet++;

                sb.Append("<div class='sarzaRiadok'>");
                sb.Append("<div class='sarzaHlava'>")
                  .Append("<span class='c'>").Append(m_Esc(m_H(r, a_nsm, "cbc:ID"))).Append("</span> ")
                  .Append(m_Esc(m_Prve(m_H(item, a_nsm, "cbc:Name"), m_H(item, a_nsm, "cbc:Description"))));
                string sKod = m_H(item, a_nsm, "cac:SellersItemIdentification/cbc:ID");
                if (sKod.Length > 0)
                {
                    sb.Append(" <span class='slabe'>").Append(m_Esc(sKod)).Append("</span>");
                }
                sb.Append("</div>");

                sb.Append("<div class='kody'>");
                m_KodyDoBloku(sb, kody, daty, a_sPopis);
                sb.Append("</div>");
                sb.Append("</div>");
            }

            if (nPocet == 0)
            {
                return "";
            }

            // The section carries novaStrana, which starts a new printed page. Title and small
            // note are inserted unescaped, so callers must pass literal text only.
            return "<div class='blok novaStrana'><div class='titul'>" + a_sTitul + "</div>"
                 + "<div class='drobne'>" + a_sDrobne + "</div>"
                 + sb + "</div>";
        }

        /// <summary>
        /// Kody ako Code 128, ku kazdemu datum podla poradia. Datumy navyse idu bez kodu.
        /// </summary>
        private static void m_KodyDoBloku(StringBuilder a_sb, List<string> a_lst, List<string> a_lstDatum, string a_sPopis)
        {
            // Pairing is by index. Example: codes A and B with dates d1, d2 and d3 give A with d1,
            // B with d2, and d3 as a separate entry without a barcode. An empty code is skipped
            // together with the date at its index.
            for (int i = 0; i < a_lst.Count; i++)
            {
                string s = a_lst[i];
                if (s.Length == 0)
                {
                    continue;
                }
                string sDatum = a_lstDatum != null && i < a_lstDatum.Count ? a_lstDatum[i] : "";

                // Each code is drawn by CiarovyKod.m_Code128, and the caption is the singular name
                // plus, when present, the converted date after "do".
                a_sb.Append("<div class='kodPolozka'>")
                    .Append(CiarovyKod.m_Code128(s, 34))
                    .Append("<div class='kodPopis'>").Append(m_Esc(a_sPopis));
                if (sDatum.Length > 0)
                {
                    a_sb.Append(" · do ").Append(m_Esc(m_Datum(sDatum)));
                }
                a_sb.Append("</div></div>");
            }
            if (a_lstDatum != null)
            {
                // Dates beyond the number of codes would otherwise be lost, so they are listed as
                // text entries without a barcode.
                for (int i = a_lst.Count; i < a_lstDatum.Count; i++)
                {
                    if (a_lstDatum[i].Length > 0)
                    {
                        a_sb.Append("<div class='kodPolozka'><div class='kodPopis'>")
                            .Append("dátum bez šarže · ").Append(m_Esc(m_Datum(a_lstDatum[i])))
                            .Append("</div></div>");
                    }
                }
            }
        }

        // ------------------------------------------------ rozpis podla dodavok

        /// <summary>
        /// Rozpis poloziek podla miesta dodania a podla dodacich listov, ak su
        /// aspon dve rozne.
        /// </summary>
        private static string m_StranaDodavky(XmlNode a_ubl, XmlNamespaceManager a_nsm, bool a_bDobropis)
        {
            // Collects one row per line that has an Item, then checks whether the lines spread
            // over at least two delivery GLNs or at least two delivery notes. Only then a new page
            // lists the lines grouped by each such key, one table per group.
            string sCesta = a_bDobropis ? "cac:CreditNoteLine" : "cac:InvoiceLine";
            string sMnoz  = a_bDobropis ? "cbc:CreditedQuantity" : "cbc:InvoicedQuantity";

            // { Gln, DodaciList, Zakazka, Kod, Nazov, Mnozstvo, Mj, IdRiadka }
            List<string[]> lst = new List<string[]>();

            foreach (XmlNode r in m_Uzly(a_ubl, a_nsm, sCesta))
            {
                XmlNode item = m_Uzol(r, a_nsm, "cac:Item");
                if (item == null)
                {
                    continue;
                }
                // The GLN is taken from the store_number_gln property, or from delivery_party_gln
                // when that is empty.
                string sGln    = m_Prve(m_Vlastnost(item, a_nsm, "store_number_gln"), m_Vlastnost(item, a_nsm, "delivery_party_gln"));
                string sDokId  = m_Vlastnost(item, a_nsm, "delivery_note_number");
                string sObjNo  = m_Vlastnost(item, a_nsm, "supplier_order_number");
                string sKod    = m_H(item, a_nsm, "cac:SellersItemIdentification/cbc:ID");
                string sNazov  = m_Prve(m_H(item, a_nsm, "cbc:Name"), m_H(item, a_nsm, "cbc:Description"));
                string sMnoz2  = m_H(r, a_nsm, sMnoz);
                string sMj     = m_Mj(m_Atribut(r, a_nsm, sMnoz, "unitCode"));
                string sPor    = m_H(r, a_nsm, "cbc:ID");

                // The row layout is fixed by index: grouping uses positions 0 and 1 and
                // m_TabulkaRozpisu reads positions 1 to 7, so the order in this array must not
                // change.
                lst.Add(new string[] { sGln, sDokId, sObjNo, sKod, sNazov, sMnoz2, sMj, sPor });
            }

            if (lst.Count == 0)
            {
                return "";
            }

            // An empty value counts as a value of its own. Example: three lines with delivery
            // notes A, A and none give two distinct values, so a breakdown appears with a group
            // "bez dodacieho listu".
            int nGln = m_PocetRoznych(lst, 0);
            int nDok = m_PocetRoznych(lst, 1);
            if (nGln < 2 && nDok < 2)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='blok novaStrana'>")
              .Append("<div class='titul'>Rozpis podľa dodávok</div>");

            if (nGln >= 2)
            {
                sb.Append("<div class='podtitul'>Podľa miesta dodania</div>");
                // Groups follow the order in which each GLN first appears among the lines.
                foreach (string sGln in m_Rozne(lst, 0))
                {
                    sb.Append("<div class='skupina'><div class='skupinaHlava'>")
                      .Append(sGln.Length > 0 ? "GLN " + m_Esc(sGln) : "bez uvedeného miesta dodania");

                    // A group header gets the delivery place text only when its GLN equals the
                    // document's DeliveryLocation ID; other groups show the GLN alone.
                    string sMs = m_AdresaDodania(a_ubl, a_nsm, sGln);
                    if (sMs.Length > 0)
                    {
                        sb.Append(" <span class='slabe'>").Append(m_Esc(sMs)).Append("</span>");
                    }
                    sb.Append("</div>");
                    m_TabulkaRozpisu(sb, lst, 0, sGln);
                    sb.Append("</div>");
                }
            }

            if (nDok >= 2)
            {
                sb.Append("<div class='podtitul'>Podľa dodacích listov</div>");
                foreach (string sDokId in m_Rozne(lst, 1))
                {
                    sb.Append("<div class='skupina'><div class='skupinaHlava'>")
                      .Append(sDokId.Length > 0 ? "Dodací list " + m_Esc(sDokId) : "bez dodacieho listu")
                      .Append("</div>");
                    m_TabulkaRozpisu(sb, lst, 1, sDokId);
                    sb.Append("</div>");
                }
            }

            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Rows are selected by an exact, case-sensitive match on the given column; each row shows
        /// line ID, delivery note, order, code, name, quantity and unit.
        /// </summary>
        private static void m_TabulkaRozpisu(StringBuilder a_sb, List<string[]> a_lst, int a_iStlpec, string a_sHodnota)
        {
            a_sb.Append("<table class='polozky rozpis'><thead><tr>")
                .Append("<th class='c'>#</th><th>Dodací list</th><th>Zákazka</th>")
                .Append("<th>Kód</th><th>Názov</th>")
                .Append("<th class='p'>Množstvo</th><th class='c'>MJ</th>")
                .Append("</tr></thead><tbody>");
            foreach (string[] p in a_lst)
            {
                if (!string.Equals(p[a_iStlpec], a_sHodnota, StringComparison.Ordinal))
                {
                    continue;
                }
                a_sb.Append("<tr>")
                    .Append("<td class='c'>").Append(m_Esc(p[7])).Append("</td>")
                    .Append("<td>").Append(m_Esc(p[1])).Append("</td>")
                    .Append("<td>").Append(m_Esc(p[2])).Append("</td>")
                    .Append("<td>").Append(m_Esc(p[3])).Append("</td>")
                    .Append("<td>").Append(m_Esc(p[4])).Append("</td>")
                    .Append("<td class='p'>").Append(m_Esc(p[5])).Append("</td>")
                    .Append("<td class='c'>").Append(m_Esc(p[6])).Append("</td>")
                    .Append("</tr>");
            }
            a_sb.Append("</tbody></table>");
        }

        /// <summary>
        /// Keeps first-seen order and tests with List.Contains, so the work grows with the square
        /// of the number of lines.
        /// </summary>
        private static List<string> m_Rozne(List<string[]> a_lst, int a_iStlpec)
        {
            List<string> lst = new List<string>();
            foreach (string[] p in a_lst)
            {
                if (!lst.Contains(p[a_iStlpec]))
                {
                    lst.Add(p[a_iStlpec]);
                }
            }
            return lst;
        }

        private static int m_PocetRoznych(List<string[]> a_lst, int a_iStlpec)
        {
            return m_Rozne(a_lst, a_iStlpec).Count;
        }

        /// <summary>
        /// Popis dodacieho miesta, ak GLN zodpoveda dodaciemu miestu dokladu.
        /// </summary>
        private static string m_AdresaDodania(XmlNode a_ubl, XmlNamespaceManager a_nsm, string a_sGln)
        {
            // An empty GLN returns nothing at once. The document's DeliveryLocation ID is compared
            // as raw text, without its scheme and case-sensitively, and the parts are joined with
            // ", " in the order name, street, city, postal code.
            if (a_sGln.Length == 0)
            {
                return "";
            }
            string sMs = m_H(a_ubl, a_nsm, "cac:Delivery/cac:DeliveryLocation/cbc:ID");
            if (!string.Equals(sMs, a_sGln, StringComparison.Ordinal))
            {
                return "";
            }

            List<string> lst = new List<string>();
            m_PridajAk(lst, m_H(a_ubl, a_nsm, "cac:Delivery/cac:DeliveryParty/cac:PartyName/cbc:Name"));
            m_PridajAk(lst, m_H(a_ubl, a_nsm, "cac:Delivery/cac:DeliveryLocation/cac:Address/cbc:StreetName"));
            m_PridajAk(lst, m_H(a_ubl, a_nsm, "cac:Delivery/cac:DeliveryLocation/cac:Address/cbc:CityName"));
            m_PridajAk(lst, m_H(a_ubl, a_nsm, "cac:Delivery/cac:DeliveryLocation/cac:Address/cbc:PostalZone"));
            return string.Join(", ", lst.ToArray());
        }

        // ----------------------------------------- zlava na riadku

        /// <summary>
        /// Zlavy a prirazky riadka (cac:Price/cac:AllowanceCharge a cac:AllowanceCharge).
        /// Vrati cenu pred zlavou a v out parametroch hlavicku a hodnotu stlpca so zlavou.
        /// </summary>
        private static string m_CenaPredAZlava(XmlNode a_riadok, XmlNamespaceManager a_nsm,
                                               string a_sCenaPo, out string a_sHlavicka, out string a_sHodnota)
        {
            // Both out values are cleared first, so every return leaves them defined; empty header
            // and value mean the discount column stays blank.
            a_sHlavicka = "";
            a_sHodnota = "";

            // Price-level allowances (under cac:Price) and line-level allowances (directly on the
            // line) are collected separately but counted together.
            XmlNodeList a_ac = m_Uzly(a_riadok, a_nsm, "cac:Price/cac:AllowanceCharge");
            XmlNodeList c_ac = m_Uzly(a_riadok, a_nsm, "cac:AllowanceCharge");

            int nPocet = (a_ac == null ? 0 : a_ac.Count) + (c_ac == null ? 0 : c_ac.Count);
            if (nPocet == 0)
            {
                return a_sCenaPo;
            }

            // Only a single price-level allowance supplies its BaseAmount as the price before
            // discount; with none or several, the net PriceAmount is returned as the unit price.
            string sPred = a_sCenaPo;
            if (a_ac != null && a_ac.Count == 1)
            {
                string sB = m_H(a_ac[0], a_nsm, "cbc:BaseAmount");
                if (sB.Length > 0)
                {
                    sPred = sB;
                }
            }

            // With exactly one allowance of either level, the header names its kind; a value that
            // cannot be determined clears the header again, leaving the column empty.
            if (nPocet == 1)
            {
                XmlNode ac = a_ac != null && a_ac.Count == 1 ? a_ac[0] : c_ac[0];
                bool bPriplatok = m_JePriplatok(ac, a_nsm);
                a_sHlavicka = bPriplatok ? "Prirážka" : "Zľava";
                a_sHodnota  = m_HodnotaZlavy(ac, a_nsm);
                if (a_sHodnota.Length == 0)
                {
                    a_sHlavicka = "";
                }
                return sPred;
            }

            // Viac zliav, pod sebou, +/- podla toho, co je ktora.
            StringBuilder sb = new StringBuilder();
            // With several, each non-empty value becomes its own line signed + for a charge and −
            // for an allowance, price-level entries first. Example: a price allowance with
            // multiplier 5 and a line charge of 2.00 give "− 5 %" over "+ 2.00".
            foreach (XmlNodeList lst in new XmlNodeList[] { a_ac, c_ac })
            {
                if (lst == null)
                {
                    continue;
                }
                foreach (XmlNode ac in lst)
                {
                    string sH = m_HodnotaZlavy(ac, a_nsm);
                    if (sH.Length == 0)
                    {
                        continue;
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append("<br>");
                    }
                    sb.Append(m_JePriplatok(ac, a_nsm) ? "+" : "−").Append(' ').Append(sH);
                }
            }
            if (sb.Length > 0)
            {
                a_sHlavicka = "Zľava / Prirážka";
                a_sHodnota  = sb.ToString();
            }
            return sPred;
        }

        /// <summary>
        /// Only the text "true", in any case, counts as a charge; anything else, including an empty
        /// value, counts as an allowance. m_H has already trimmed the text.
        /// </summary>
        private static bool m_JePriplatok(XmlNode a_ac, XmlNamespaceManager a_nsm)
        {
            return string.Equals(m_H(a_ac, a_nsm, "cbc:ChargeIndicator"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Percento zlavy alebo prirazky (z MultiplierFactorNumeric, inak z BaseAmount a Amount),
        /// bez percenta suma.
        /// </summary>
        private static string m_HodnotaZlavy(XmlNode a_ac, XmlNamespaceManager a_nsm)
        {
            // The percentage comes from MultiplierFactorNumeric, rounded; without it, from Amount
            // divided by BaseAmount; without either, the raw Amount is returned. Example:
            // BaseAmount 200 and Amount 15 give "7.5 %"; Amount 15 with no base gives "15".
            string  sPercent = m_Dve(m_H(a_ac, a_nsm, "cbc:MultiplierFactorNumeric"));
            if (sPercent.Length == 0)
            {
                sPercent = m_Percento(m_H(a_ac, a_nsm, "cbc:BaseAmount"), m_H(a_ac, a_nsm, "cbc:Amount"));
            }
            if (sPercent.Length > 0)
            {
                return sPercent + " %";
            }
            return m_H(a_ac, a_nsm, "cbc:Amount");
        }

        /// <summary>
        /// decimal.Round with two digits uses banker's rounding, unlike m_SDanou: 12.345 gives
        /// 12.34 and 12.355 gives 12.36. Unparseable text gives empty.
        /// </summary>
        private static string m_Dve(string a_s)
        {
            decimal d;
            if (!decimal.TryParse((a_s ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
            {
                return "";
            }
            return decimal.Round(d, 2).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Both amounts must parse, and a zero base returns empty, which keeps the division from
        /// throwing. The result is Amount × 100 / BaseAmount with banker's rounding to two places.
        /// </summary>
        private static string m_Percento(string a_sZaklad, string a_sSuma)
        {
            decimal z;
            if (!decimal.TryParse((a_sZaklad ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out z))
            {
                return "";
            }
            decimal s;
            if (!decimal.TryParse((a_sSuma ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out s))
            {
                return "";
            }
            if (z == 0m)
            {
                return "";
            }
            return decimal.Round(s * 100m / z, 2).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Zlavy a poplatky na urovni dokladu (cac:AllowanceCharge).
        /// </summary>
        private static string m_PoplatkyDokladu(XmlNode a_ubl, XmlNamespaceManager a_nsm, string a_sMena)
        {
            // Selects only AllowanceCharge elements directly under the document root, not those on
            // lines. Each becomes one row with reason, percent, base, tax category with rate, and
            // signed amount with currency.
            XmlNodeList oZoz = m_Uzly(a_ubl, a_nsm, "cac:AllowanceCharge");
            if (oZoz == null || oZoz.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='blok'><div class='titul'>Zľavy a poplatky za doklad</div>");
            sb.Append("<table class='polozky'><thead><tr>");
            sb.Append("<th>Popis</th>");
            sb.Append("<th class='p'>%</th>");
            sb.Append("<th class='p'>Základ</th>");
            sb.Append("<th class='c'>DPH</th>");
            sb.Append("<th class='p'>Suma</th>");
            sb.Append("</tr></thead><tbody>");

            foreach (XmlNode ac in oZoz)
            {
                bool jePoplatok = string.Equals(m_H(ac, a_nsm, "cbc:ChargeIndicator").Trim(), "true", StringComparison.OrdinalIgnoreCase);

                // The reason text is preferred, then the reason code, then a generic word chosen
                // by kind.
                string sPopis  = m_Prve(m_H(ac, a_nsm, "cbc:AllowanceChargeReason"), m_H(ac, a_nsm, "cbc:AllowanceChargeReasonCode"));
                if (sPopis.Length == 0)
                {
                    sPopis = jePoplatok ? "Poplatok" : "Zľava";
                }
                string sPercento = m_H(ac, a_nsm, "cbc:MultiplierFactorNumeric");
                string sZaklad   = m_H(ac, a_nsm, "cbc:BaseAmount");
                string sSuma     = m_H(ac, a_nsm, "cbc:Amount");
                string sKat      = m_H(ac, a_nsm, "cac:TaxCategory/cbc:ID");
                string sSadzba   = m_H(ac, a_nsm, "cac:TaxCategory/cbc:Percent");

                // The tax column joins category ID and rate, so category S with rate 20 gives "S
                // 20 %", and a category without rate gives just "S".
                string sDph = (sKat + " " + (sSadzba.Length > 0 ? sSadzba + " %" : "")).Trim();
                string sZnam = jePoplatok ? "+" : "−";

                sb.Append("<tr>");
                sb.Append("<td>").Append(m_Esc(sPopis)).Append("</td>");
                sb.Append("<td class='p'>").Append(sPercento.Length > 0 ? m_Esc(sPercento) + " %" : "").Append("</td>");
                sb.Append("<td class='p'>").Append(m_Esc(sZaklad)).Append("</td>");
                sb.Append("<td class='c'>").Append(m_Esc(sDph)).Append("</td>");
                // The sign only labels the row; the amount text is shown as it stands in the XML,
                // followed by the currency when one is known.
                sb.Append("<td class='p'>").Append(m_Esc(sZnam + " " + sSuma + (string.IsNullOrEmpty(a_sMena) ? "" : " " + a_sMena))).Append("</td>");
                sb.Append("</tr>");
            }

            sb.Append("</tbody></table></div>");
            return sb.ToString();
        }

        /// <summary>
        /// Rekapitulacia DPH (cac:TaxTotal/cac:TaxSubtotal) a sumy dokladu.
        /// </summary>
        private static string m_Sumy(XmlNode a_ubl, XmlNamespaceManager a_nsm, string a_sMena)
        {
            // Two blocks share the spodok container: the tax breakdown on the left and the totals
            // on the right, as the style sheet arranges them.
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='spodok'>");

            // --- Rozpis DPH ---------------------------------------------------
            sb.Append("<div class='blok uzky'><div class='titul'>Daňové údaje</div>");
            sb.Append("<table class='polozky'><thead><tr>");
            sb.Append("<th>Kód</th><th class='p'>Základ dane</th>");
            sb.Append("<th class='p'>% DPH</th><th class='p'>Čiastka DPH</th>");
            sb.Append("</tr></thead><tbody>");

            // The path collects subtotals from every TaxTotal; when none exist, one row with a
            // dash keeps the table from looking broken.
            XmlNodeList oRozp = m_Uzly(a_ubl, a_nsm, "cac:TaxTotal/cac:TaxSubtotal");
            if (oRozp == null || oRozp.Count == 0)
            {
                sb.Append("<tr><td colspan='4' class='nic'>—</td></tr>");
            }
            else
            {
                foreach (XmlNode s in oRozp)
                {
                    sb.Append("<tr>");
                    sb.Append("<td>").Append(m_Esc(m_H(s, a_nsm, "cac:TaxCategory/cbc:ID"))).Append("</td>");
                    sb.Append("<td class='p'>").Append(m_Esc(m_H(s, a_nsm, "cbc:TaxableAmount"))).Append("</td>");
                    sb.Append("<td class='p'>").Append(m_Esc(m_H(s, a_nsm, "cac:TaxCategory/cbc:Percent"))).Append("</td>");
                    sb.Append("<td class='p'>").Append(m_Esc(m_H(s, a_nsm, "cbc:TaxAmount"))).Append("</td>");
                    sb.Append("</tr>");

                    // Dovod oslobodenia od dane pod riadkom kategorie.
                    string sDovod = m_Prve(m_H(s, a_nsm, "cac:TaxCategory/cbc:TaxExemptionReason"),
                                           m_H(s, a_nsm, "cac:TaxCategory/cbc:TaxExemptionReasonCode"));
                    // The exemption reason, or its code when the text is empty, gets its own
                    // full-width row under the category it belongs to.
                    if (sDovod.Length > 0)
                    {
                        sb.Append("<tr><td colspan='4' class='doplnok'>").Append(m_Esc(sDovod)).Append("</td></tr>");
                    }
                }
            }
            sb.Append("</tbody></table></div>");

            // --- Sumy --------------------------------------------------------
            XmlNode oTot = m_Uzol(a_ubl, a_nsm, "cac:LegalMonetaryTotal");

            // A missing LegalMonetaryTotal leaves oTot null, and every m_H on it then returns
            // empty, so those rows vanish. Rows with a_bAjNulu true show even zero; discounts,
            // charges, prepaid and rounding rows disappear when zero. The tax amount comes from
            // the first TaxTotal.
            sb.Append("<div class='blok uzky sumar'><table class='udaje'>");
            sb.Append(m_Suma("Spolu riadky",       m_H(oTot, a_nsm, "cbc:LineExtensionAmount"),      a_sMena, false, true));
            sb.Append(m_Suma("– Zľavy za doklad",  m_H(oTot, a_nsm, "cbc:AllowanceTotalAmount"),     a_sMena, false, false));
            sb.Append(m_Suma("+ Poplatky za doklad",m_H(oTot, a_nsm, "cbc:ChargeTotalAmount"),        a_sMena, false, false));
            sb.Append(m_Suma("Základ dane spolu",  m_H(oTot, a_nsm, "cbc:TaxExclusiveAmount"),       a_sMena, false, true));
            sb.Append(m_Suma("DPH",                m_H(a_ubl, a_nsm, "cac:TaxTotal/cbc:TaxAmount"),  a_sMena, false, true));
            sb.Append(m_Suma("Spolu s DPH",        m_H(oTot, a_nsm, "cbc:TaxInclusiveAmount"),        a_sMena, false, true));
            sb.Append(m_Suma("– Uhradené zálohy",  m_H(oTot, a_nsm, "cbc:PrepaidAmount"),            a_sMena, false, false));
            sb.Append(m_Suma("Zaokrúhlenie",       m_H(oTot, a_nsm, "cbc:PayableRoundingAmount"),    a_sMena, false, false));
            // The payable row is highlighted and shown even at zero, as long as the value is
            // present at all.
            sb.Append(m_Suma("Suma k úhrade",      m_H(oTot, a_nsm, "cbc:PayableAmount"),            a_sMena, true, true));
            sb.Append("</table></div>");

            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Poznamky dokladu (cbc:Note).
        /// </summary>
        private static string m_Poznamky(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // Each cbc:Note directly under the root becomes its own paragraph; notes that are
            // empty after trimming are skipped, and line breaks become br tags.
            XmlNodeList oZoz = m_Uzly(a_ubl, a_nsm, "cbc:Note");
            if (oZoz == null || oZoz.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='blok'><div class='titul'>Poznámky</div>");

            foreach (XmlNode poz in oZoz)
            {
                string sTxt = (poz.InnerText ?? "").Trim();
                if (sTxt.Length == 0)
                {
                    continue;
                }
                sb.Append("<p class='pozn'>").Append(m_EscRiadky(sTxt)).Append("</p>");
            }

            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Prilohy dokladu (cac:AdditionalDocumentReference, cbc:EmbeddedDocumentBinaryObject).
        /// </summary>
        private static string m_Prilohy(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // Lists attachments by name, type and estimated size without embedding their content.
            // Every reference gets a row, including ones without an embedded object, which then
            // show the ID with empty type and size.
            XmlNodeList oZoz = m_Uzly(a_ubl, a_nsm, "cac:AdditionalDocumentReference");
            if (oZoz == null || oZoz.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            StringBuilder sbR = new StringBuilder();
            foreach (XmlNode ad in oZoz)
            {
                XmlNode oObj = m_Uzol(ad, a_nsm, "cac:Attachment/cbc:EmbeddedDocumentBinaryObject");
                string sMeno = m_Prve(m_Atr(oObj, "filename"), m_H(ad, a_nsm, "cbc:ID"));
                string sTyp  = m_Atr(oObj, "mimeCode");

                // Velkost prilohy v kB, z dlzky base64 retazca.
                string sVel = "";
                if (oObj != null && oObj.InnerText != null)
                {
                    // The size is estimated from the base64 length: every 4 characters carry 3
                    // bytes, and the integer division truncates. Example: 8192 characters give
                    // 6144 bytes, shown as 6 kB; anything shorter than 1366 characters shows 0 kB.
                    // Whitespace inside the text is counted too.
                    sVel = (oObj.InnerText.Length * 3L / 4L / 1024L).ToString() + " kB";
                }

                sbR.Append("<tr><td>").Append(m_Esc(sMeno)).Append("</td>");
                sbR.Append("<td>").Append(m_Esc(sTyp)).Append("</td>");
                sbR.Append("<td class='p'>").Append(m_Esc(sVel)).Append("</td></tr>");
            }

            if (sbR.Length == 0)
            {
                return "";
            }

            sb.Append("<div class='blok'><div class='titul'>Prílohy</div>");
            sb.Append("<table class='polozky'><thead><tr>");
            sb.Append("<th>Súbor</th><th>Typ</th><th class='p'>Veľkosť</th>");
            sb.Append("</tr></thead><tbody>").Append(sbR).Append("</tbody></table></div>");
            return sb.ToString();
        }

        // ------------------------------------------------------------------- ram

        private static string m_Verzia()
        {
            // Returns the executing assembly's version for the footer, or "?" when it cannot be
            // read.
            try
            {
                return typeof(NahladHtml).Assembly.GetName().Version.ToString();
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Specifikacia a proces dokladu (CustomizationID, ProfileID, UBLVersionID) v kratkom
        /// tvare; cele hodnoty su v titulku.
        /// </summary>
        private static string m_Specifikacia(XmlNode a_ubl, XmlNamespaceManager a_nsm)
        {
            // Without any of the three IDs nothing is shown. The short label names EN 16931 when
            // CustomizationID contains "en16931" and PEPPOL BIS Billing 3.0 when it contains both
            // "peppol.eu" and "billing:3.0", joined by " / "; otherwise the raw CustomizationID,
            // or ProfileID, is shown.
            string sSpec = m_H(a_ubl, a_nsm, "cbc:CustomizationID");
            string sProc = m_H(a_ubl, a_nsm, "cbc:ProfileID");
            string sUbl  = m_H(a_ubl, a_nsm, "cbc:UBLVersionID");
            if (sSpec.Length == 0 && sProc.Length == 0 && sUbl.Length == 0)
            {
                return "";
            }

            // Zname specifikacie kratko, neznamu hodnotu tak, ako je.
            StringBuilder sbUkaz = new StringBuilder();
            if (sSpec.IndexOf("en16931", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sbUkaz.Append("EN 16931");
            }
            if (sSpec.IndexOf("peppol.eu", StringComparison.OrdinalIgnoreCase) >= 0
                && sSpec.IndexOf("billing:3.0", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (sbUkaz.Length > 0) { sbUkaz.Append(" / "); }
                sbUkaz.Append("PEPPOL BIS Billing 3.0");
            }
            if (sbUkaz.Length == 0)
            {
                sbUkaz.Append(sSpec.Length > 0 ? sSpec : sProc);
            }

            if (sProc.Length > 0)
            {
                // The pattern captures the digits between "billing:" and the next colon; a
                // ProfileID containing "billing:01:" adds ", proces 01", and without a match no
                // process is shown.
                System.Text.RegularExpressions.Match oRx = System.Text.RegularExpressions.Regex.Match(sProc, @"billing:(\d+):", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (oRx.Success)
                {
                    sbUkaz.Append(", proces ").Append(oRx.Groups[1].Value);
                }
            }
            if (sUbl.Length > 0)
            {
                sbUkaz.Append(", UBL ").Append(sUbl);
            }

            StringBuilder sbT = new StringBuilder();
            if (sSpec.Length > 0) { sbT.Append(sSpec); }
            if (sProc.Length > 0) { sbT.Append(sbT.Length > 0 ? "\n" : "").Append(sProc); }

            // The full IDs go into the tooltip, separated by a newline. Tooltip and label are both
            // escaped; the tooltip sits in a single-quoted attribute, which m_Esc covers by
            // escaping the apostrophe.
            return "<span title='" + m_Esc(sbT.ToString()) + "'>" + m_Esc(sbUkaz.ToString()) + "</span>";
        }

        private static string m_Stranka(string a_sTitul, string a_sTelo, string a_sPopisZdroja)
        {
            // Overload for pages without a specification, used by the error pages and by the
            // unknown-document page.
            return m_Stranka(a_sTitul, a_sTelo, a_sPopisZdroja, "");
        }

        private static string m_Stranka(string a_sTitul, string a_sTelo, string a_sPopisZdroja, string a_sSpec)
        {
            // Produces the whole document with the style sheet embedded, so a saved file opens on
            // its own. The title is escaped; body and specification are inserted as ready HTML.
            // The footer adds the source description, the specification, the creation time in the
            // Windows culture's general format and the assembly version.
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html lang='sk'>\n<head>\n");
            sb.Append("<meta charset='utf-8'>\n");
            // Asks Internet Explorer based hosts for their newest rendering mode; the style sheet
            // also uses tables and margins where such hosts ignore flex gap.
            sb.Append("<meta http-equiv='X-UA-Compatible' content='IE=edge'>\n");
            sb.Append("<meta name='viewport' content='width=device-width, initial-scale=1'>\n");
            sb.Append("<title>").Append(m_Esc(a_sTitul)).Append("</title>\n");
            sb.Append("<style>\n").Append(c_sCss).Append("</style>\n");
            sb.Append("</head>\n<body>\n<div class='doklad'>\n");
            sb.Append(a_sTelo);
            sb.Append("<div class='patka'>");
            sb.Append("Náhľad zostavený z XML dokladu ");
            if (!string.IsNullOrEmpty(a_sPopisZdroja))
            {
                sb.Append(m_Esc(a_sPopisZdroja)).Append(" ");
            }
            if (!string.IsNullOrEmpty(a_sSpec))
            {
                sb.Append("· ").Append(a_sSpec).Append(" ");
            }
            sb.Append("– brileMex, segment eFAKTURA.");
            sb.Append("<br>Vytvorené ").Append(m_Esc(DateTime.Now.ToString("g", i_clsWin)));
            sb.Append("   ·   jalmeDex ").Append(m_Esc(m_Verzia()));
            sb.Append("<br><span class='drobne'>Nie je to účtovný doklad ani tlačová zostava zo SAP-u "
                    + "– je to obsah XML, ktorý odišiel alebo prišiel.</span>");
            sb.Append("</div>\n");
            sb.Append("</div>\n</body>\n</html>\n");
            return sb.ToString();
        }

        // -------------------------------------------------------------- blok

        private static string m_Dvojica(string a_sKluc, string a_sHodnota)
        {
            // Builds a label/value table row, or nothing for an empty value; every optional row in
            // the party, payment and QR tables depends on this to disappear.
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return "";
            }
            return "<tr><td class='k'>" + m_Esc(a_sKluc) + "</td><td class='v'>" + m_Esc(a_sHodnota) + "</td></tr>";
        }

        /// <summary>
        /// The value is inserted as it is, so the caller must pass already escaped HTML; only the
        /// label is escaped here.
        /// </summary>
        private static string m_DvojicaHtml(string a_sKluc, string a_sHtml)
        {
            if (string.IsNullOrEmpty(a_sHtml))
            {
                return "";
            }
            return "<tr><td class='k'>" + m_Esc(a_sKluc) + "</td><td class='v'>" + a_sHtml + "</td></tr>";
        }

        /// <summary>
        /// Riadok sumoveho bloku. a_bCelkom zvyrazni riadok ("Suma k uhrade");
        /// a_bAjNulu ukaze riadok aj s nulovou sumou.
        /// </summary>
        private static string m_Suma(string a_sKluc, string a_sHodnota, string a_sMena, bool a_bCelkom, bool a_bAjNulu)
        {
            // An empty value always hides the row. Example: a prepaid amount of "0.00" is hidden
            // because neither flag is set, while the same text for the payable amount is shown
            // because a_bCelkom is true.
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return "";
            }
            if (!a_bCelkom && !a_bAjNulu && m_JeNula(a_sHodnota))
            {
                return "";
            }
            string sMena = string.IsNullOrEmpty(a_sMena) ? "" : " " + a_sMena;
            string sCls = a_bCelkom ? " class='celkom'" : "";
            return "<tr" + sCls + "><td class='k'>" + m_Esc(a_sKluc) + "</td>"
                 + "<td class='v'>" + m_Esc(a_sHodnota + sMena) + "</td></tr>";
        }

        /// <summary>
        /// Unparseable text does not count as zero, so such a value is still shown rather than
        /// hidden.
        /// </summary>
        private static bool m_JeNula(string a_s)
        {
            decimal d;
            return decimal.TryParse(a_s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) && d == 0m;
        }

        /// <summary>
        /// A null a_sNepisAkJeToTo turns the duplicate test off. Line breaks in the value become br
        /// tags through m_EscRiadky.
        /// </summary>
        private static void m_Doplnok(StringBuilder a_sb, string a_sKluc, string a_sHodnota, string a_sNepisAkJeToTo)
        {
            if (string.IsNullOrEmpty(a_sHodnota))
            {
                return;
            }
            // Ak je hodnota rovnaka ako porovnavana (napr. popis a nazov), nepise sa dvakrat.
            if (a_sNepisAkJeToTo != null && string.Equals(a_sHodnota, a_sNepisAkJeToTo, StringComparison.Ordinal))
            {
                return;
            }
            a_sb.Append("<div class='doplnok'><b>").Append(m_Esc(a_sKluc)).Append(":</b> ")
                .Append(m_EscRiadky(a_sHodnota)).Append("</div>");
        }

        private static void m_PridajAk(List<string> a_lst, string a_s)
        {
            if (!string.IsNullOrEmpty(a_s))
            {
                a_lst.Add(a_s);
            }
        }

        /// <summary>
        /// An empty string counts as missing, like null, and the result is never null, which lets
        /// callers use Length directly.
        /// </summary>
        private static string m_Prve(string a_s1, string a_s2)
        {
            return !string.IsNullOrEmpty(a_s1) ? a_s1 : (a_s2 ?? "");
        }

        /// <summary>
        /// Kod mernej jednotky UN/ECE na slovensku skratku.
        /// </summary>
        private static string m_Mj(string a_sKod)
        {
            // The code is trimmed and upper-cased before lookup, so "kgm " maps to kg. An unknown
            // code is returned as given, and null returns empty text.
            switch ((a_sKod ?? "").Trim().ToUpperInvariant())
            {
                case "H87": return "ks";
                case "C62": return "ks";
                case "NAR": return "ks";
                case "SET": return "súpr";
                case "PR":  return "pár";
                case "XPX": return "bal";

                case "KGM": return "kg";
                case "GRM": return "g";
                case "TNE": return "t";

                case "MTR": return "m";
                case "CMT": return "cm";
                case "MMT": return "mm";
                case "KMT": return "km";
                case "MTK": return "m²";
                case "MTQ": return "m³";

                case "LTR": return "l";
                case "MLT": return "ml";

                case "MIN": return "min";
                case "HUR": return "hod";
                case "DAY": return "deň";
                case "WEE": return "týž";
                case "MON": return "mes";
                case "ANN": return "rok";

                case "KWH": return "kWh";
                case "E48": return "služba";

                default: return a_sKod ?? "";
            }
        }

        /// <summary>
        /// Codes 380 and 388 both print FAKTÚRA; unknown or empty codes fall back by root element
        /// kind, so a credit note without a known code still reads DOBROPIS.
        /// </summary>
        private static string m_NazovTypu(string a_sKod, bool a_bDobropis)
        {
            switch ((a_sKod ?? "").Trim())
            {
                case "380": return "FAKTÚRA";
                case "381": return "DOBROPIS";
                case "383": return "ŤARCHOPIS";
                case "384": return "OPRAVNÁ FAKTÚRA";
                case "386": return "ZÁLOHOVÁ FAKTÚRA";
                case "388": return "FAKTÚRA";
                case "389": return "SAMOFAKTURÁCIA";
                default:    return a_bDobropis ? "DOBROPIS" : "FAKTÚRA";
            }
        }

        /// <summary>
        /// Rozpisany nazov druhu dokladu za kodom typu v hlavicke.
        /// </summary>
        private static string m_PopisTypu(string a_sKod)
        {
            // The text includes its leading dash, so the caller appends it straight after the
            // code; unknown codes add nothing.
            switch ((a_sKod ?? "").Trim())
            {
                case "380": return " – faktúra";
                case "381": return " – dobropis";
                case "383": return " – ťarchopis";
                case "384": return " – opravná faktúra";
                case "386": return " – zálohová faktúra";
                case "388": return " – daňová faktúra";
                case "389": return " – samofakturácia";
                default:    return "";
            }
        }

        /// <summary>
        /// Cislo dokladu pre meno suboru (len pismena, cislice, '-' a '_');
        /// bez neho datum a cas.
        /// </summary>
        private static string m_CisloDoMena(string a_sXml)
        {
            // Parses the XML again and registers only cbc, which is all the ID path needs. Only
            // letters, digits, '-' and '_' survive, so "FA/15 A" becomes "FA15A". Any failure, or
            // a number that filters to nothing, falls back to the local time as yyyyMMdd_HHmmss.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(a_sXml ?? "");

                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("cbc", c_sCbc);

                XmlNode ubl = m_NajdiUbl(doc);
                string sCislo = ubl == null ? "" : m_H(ubl, nsm, "cbc:ID");

                StringBuilder sb = new StringBuilder();
                foreach (char c in sCislo)
                {
                    if (Char.IsLetterOrDigit(c) || c == '-' || c == '_')
                    {
                        sb.Append(c);
                    }
                }
                if (sb.Length > 0)
                {
                    return sb.ToString();
                }
            }
            catch
            {
            }
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Volne meno suboru: ak subor existuje, prida " (2)", " (3)", ...
        /// </summary>
        private static string m_VolneMeno(string a_sCesta)
        {
            // Tries " (2)" up to " (999)" in the same folder, keeping the extension, so an
            // existing nahlad.html leads to "nahlad (2).html". When every candidate exists, the
            // original path is returned.
            if (!File.Exists(a_sCesta))
            {
                return a_sCesta;
            }

            string sAdr = Path.GetDirectoryName(a_sCesta) ?? "";
            string sMenoCiste = Path.GetFileNameWithoutExtension(a_sCesta);
            string sPripona   = Path.GetExtension(a_sCesta);

            for (int i = 2; i < 1000; i++)
            {
                string sSkus = Path.Combine(sAdr, sMenoCiste + " (" + i.ToString() + ")" + sPripona);
                if (!File.Exists(sSkus))
                {
                    return sSkus;
                }
            }
            return a_sCesta;
        }

        // ------------------------------------------------------------ XML pom.

        private static XmlNode m_NajdiUbl(XmlDocument a_doc)
        {
            // The root is accepted by local name alone. Otherwise the document is searched with
            // the exact UBL namespace URIs, taking the first Invoice in document order before any
            // CreditNote; a null document, an empty one or no match returns null.
            if (a_doc == null || a_doc.DocumentElement == null)
            {
                return null;
            }
            string sMeno = a_doc.DocumentElement.LocalName;
            if (sMeno == "Invoice" || sMeno == "CreditNote")
            {
                return a_doc.DocumentElement;
            }

            XmlNodeList oZoz = a_doc.GetElementsByTagName("Invoice", c_sInvoice);
            if (oZoz != null && oZoz.Count > 0)
            {
                return oZoz[0];
            }
            oZoz = a_doc.GetElementsByTagName("CreditNote", c_sCreditNote);
            if (oZoz != null && oZoz.Count > 0)
            {
                return oZoz[0];
            }
            return null;
        }

        /// <summary>
        /// The XPath is evaluated relative to the given node and the first match is used; its
        /// InnerText joins all descendant text and is trimmed. A null node, an empty path, no match
        /// or an XPath error all give "", so every reader can chain calls without null checks.
        /// </summary>
        private static string m_H(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
        {
            if (a_koren == null || string.IsNullOrEmpty(a_sCesta))
            {
                return "";
            }
            try
            {
                XmlNode o = a_koren.SelectSingleNode(a_sCesta, a_nsm);
                return o == null ? "" : (o.InnerText ?? "").Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Same guards as m_H, but returns the node itself, or null for a null root, an empty path,
        /// no match or an XPath error.
        /// </summary>
        private static XmlNode m_Uzol(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
        {
            if (a_koren == null || string.IsNullOrEmpty(a_sCesta))
            {
                return null;
            }
            try
            {
                return a_koren.SelectSingleNode(a_sCesta, a_nsm);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null on the same guards and on XPath errors; callers check for null before
        /// Count, while some loops iterate the result directly.
        /// </summary>
        private static XmlNodeList m_Uzly(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
        {
            if (a_koren == null || string.IsNullOrEmpty(a_sCesta))
            {
                return null;
            }
            try
            {
                return a_koren.SelectNodes(a_sCesta, a_nsm);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads an attribute of the first node at the path; a missing node or attribute gives
        /// empty text.
        /// </summary>
        private static string m_Atribut(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta, string a_sAtribut)
        {
            return m_Atr(m_Uzol(a_koren, a_nsm, a_sCesta), a_sAtribut);
        }

        /// <summary>
        /// Without a schemeID the trimmed value is returned alone; with one, the result is
        /// "scheme:value", plus the scheme's name in parentheses when m_NazovSchemy knows it.
        /// Example: scheme 0088 and value ABC give "0088:ABC (GLN)"; an unknown scheme gives just
        /// "scheme:ABC".
        /// </summary>
        private static string m_SchemaHodnota(XmlNode a_uzol)
        {
            if (a_uzol == null)
            {
                return "";
            }
            string sHod = (a_uzol.InnerText ?? "").Trim();
            if (sHod.Length == 0)
            {
                return "";
            }
            string sSchema = m_Atr(a_uzol, "schemeID");
            if (sSchema.Length == 0)
            {
                return sHod;
            }
            string sPopis = m_NazovSchemy(sSchema);
            return sSchema + ":" + sHod + (sPopis.Length > 0 ? " (" + sPopis + ")" : "");
        }

        /// <summary>
        /// Only three scheme codes get a name; any other code gets no suffix in m_SchemaHodnota.
        /// </summary>
        private static string m_NazovSchemy(string a_sKod)
        {
            switch ((a_sKod ?? "").Trim())
            {
                case "0245": return "DIČ";
                case "0158": return "IČO";
                case "0088": return "GLN";
                default:     return "";
            }
        }

        /// <summary>
        /// Kluc adresy na porovnanie - ulica, PSC, mesto a krajina bez medzier, velkymi pismenami.
        /// </summary>
        private static string m_KlucAdresy(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
        {
            // The five fields are joined with "|" so an empty field keeps its position; spaces and
            // tabs are removed and the text upper-cased. A missing node gives "", which callers
            // treat as no address at all.
            XmlNode a = m_Uzol(a_koren, a_nsm, a_sCesta);
            if (a == null)
            {
                return "";
            }
            string sKlic = m_H(a, a_nsm, "cbc:StreetName") + "|"
                         + m_H(a, a_nsm, "cbc:AdditionalStreetName") + "|"
                         + m_H(a, a_nsm, "cbc:PostalZone") + "|"
                         + m_H(a, a_nsm, "cbc:CityName") + "|"
                         + m_H(a, a_nsm, "cac:Country/cbc:IdentificationCode");
            return sKlic.Replace(" ", "").Replace("\t", "").ToUpperInvariant();
        }

        /// <summary>
        /// The attribute is looked up by name without a namespace and its value trimmed; a null
        /// node, a node without attributes or a missing attribute gives empty text.
        /// </summary>
        private static string m_Atr(XmlNode a_uzol, string a_sAtribut)
        {
            if (a_uzol == null || a_uzol.Attributes == null)
            {
                return "";
            }
            XmlAttribute a = a_uzol.Attributes[a_sAtribut];
            return a == null ? "" : (a.Value ?? "").Trim();
        }

        /// <summary>
        /// Escape pre HTML.
        /// </summary>
        private static string m_Esc(string a_s)
        {
            // Escapes the five markup characters including the apostrophe, which matters because
            // the generated markup quotes attribute values with single quotes. Null or empty gives
            // empty text.
            if (string.IsNullOrEmpty(a_s))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(a_s.Length + 16);
            foreach (char c in a_s)
            {
                switch (c)
                {
                    case '&':  sb.Append("&amp;"); break;
                    case '<':  sb.Append("&lt;"); break;
                    case '>':  sb.Append("&gt;"); break;
                    case '"':  sb.Append("&quot;"); break;
                    case '\'': sb.Append("&#39;"); break;
                    default:   sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Escape pre HTML a zlomy riadkov na &lt;br&gt;.
        /// </summary>
        private static string m_EscRiadky(string a_s)
        {
            // Escaping runs first so the inserted br tags survive; CRLF is replaced before lone LF
            // and CR, so a Windows line break gives one br, not two.
            string t = m_Esc(a_s);
            return t.Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
        }

        // ----------------------------------------------------------- stylopis

        private const string c_sCss = @"
:root { --ciara: #c9cdd4; --slabe: #6b7280; --tmave: #111827; --pas: #f3f4f6; }
* { box-sizing: border-box; }
body { margin: 0; padding: 24px; background: #e9ebef; color: var(--tmave);
       font: 13px/1.45 'Segoe UI', Arial, sans-serif; }
.doklad { max-width: 210mm; margin: 0 auto; padding: 16mm 14mm; background: #fff;
          border: 1px solid var(--ciara); }
/* NADPIS V JEDNOM RIADKU: co to je, cislo, kod typu. Typ dokladu patri
   k nadpisu - je to to iste tvrdenie, raz slovom a raz kodom - a nie dole
   medzi datumy. Pod nim pasik udajov vedla seba. */
.hlavicka { border-bottom: 2px solid var(--tmave); padding-bottom: 10px; }
.nadpis { font-size: 20px; font-weight: 700; letter-spacing: .3px;
          display: flex; flex-wrap: wrap; align-items: baseline; }
.nadpis .co { margin-right: 6px; }
.nadpis .cislo { font-size: 20px; }
/* Typ dokladu az na koniec riadku vpravo - margin-left:auto, nie gap:
   gap starsie prehliadace ignoruju a text sa zlepil. */
.nadpis .kod { font-size: 13px; font-weight: 400; color: var(--slabe);
               letter-spacing: 0; margin-top: 0; margin-left: auto;
               text-align: right; padding-left: 14px; }
.pasik { display: flex; flex-wrap: wrap; gap: 2px 22px; margin-top: 8px; }
.pasik .pole { white-space: nowrap; }
/* TRI DATUMY NA TRETINY - vlavo, v strede, vpravo. table-layout: fixed je
   podstatna: bez nej by si stlpce rozdelili sirku podla dlzky textu
   a stredny datum by nebol v strede.
   (22.10.2026) Dovtedy to bol flex s flex-basis 0. V prehliadaci to bolo
   spravne, ale vo vstavanom WebBrowser prvku mappera flex ani gap neplatia
   a vsetky tri sa zlepili do jedneho riadku. Tabulka drzi vsade. */
.datumy { width: 100%; table-layout: fixed; border-collapse: collapse;
          margin-top: 8px; }
.datumy td { white-space: nowrap; vertical-align: top; padding: 0; }
.datumy td.stred { text-align: center; }
.datumy td.vpravo { text-align: right; }
.datumy .k { color: var(--slabe); margin-right: 3px; }
/* Medzera je uz v HTML ako znak, aby prezila kopirovanie do textu;
   margin ju len trochu rozsiri. */
.pasik .k { color: var(--slabe); margin-right: 3px; }
.strany { display: flex; gap: 10px; margin-top: 12px; }
.strana { flex: 1 1 0; border: 1px solid var(--ciara); padding: 8px 10px; }
/* Sklad nema vlastny ramcek - pokracuje v ramceku strany, oddeleny ciarou. */
.podsekcia { margin-top: 8px; padding-top: 6px; border-top: 1px solid var(--ciara); }
.meno.maly { font-size: 13px; }
.titul { font-size: 11px; font-weight: 700; text-transform: uppercase;
         letter-spacing: .6px; color: var(--slabe); margin-bottom: 4px; }
.meno { font-size: 15px; font-weight: 700; }
.adresa { margin: 2px 0 6px; }
.zapis { margin-top: 6px; font-size: 11px; color: var(--slabe); }
.blok { margin-top: 12px; }
/* SPODOK: rekapitulacia DPH VLAVO, sumar VPRAVO pri okraji.
   (16.10.2026) Dovtedy tu bolo .blok.uzky { flex: 1 1 0 }, teda dva rovnake
   stlpce - a sumar sa zarovnaval doprava len v ramci svojej polovice, takze
   skoncil niekde v strede strany. Hlasene JKL 16.10.2026 - natlacene vlavo.
   (Uvodzovky sem nepatria: cele CSS je v C# retazci @'...' a ukoncili by ho.)
   Teraz si kazdy blok berie, co potrebuje, a sumar ma margin-left:auto,
   takze ide k pravemu okraju bez ohladu na to, aka siroka je tabulka DPH. */
.blok.uzky { flex: 0 1 auto; margin-top: 0; min-width: 0; }
.spodok { display: flex; gap: 16px; margin-top: 12px; align-items: flex-start;
          justify-content: space-between; }
.spodok .sumar { margin-left: auto; }
table { border-collapse: collapse; width: 100%; }
.udaje td { padding: 1px 0; vertical-align: top; }
.udaje td.k { color: var(--slabe); padding-right: 10px; white-space: nowrap; }
.udaje td.v { text-align: right; }
.polozky th, .polozky td { border-bottom: 1px solid var(--ciara);
                           padding: 5px 6px; vertical-align: top; }
.polozky thead th { background: var(--pas); font-size: 11px; text-transform: uppercase;
                    letter-spacing: .4px; color: var(--slabe); text-align: left;
                    border-bottom: 1px solid var(--tmave); }
.polozky .p, .polozky th.p { text-align: right; white-space: nowrap; }
.polozky .c, .polozky th.c { text-align: center; white-space: nowrap; }
/* Prvy stlpec (poradove cislo) len na styri cislice - viac riadkov
   faktura nema. Dovtedy si bral sirku podla hlavicky a vznikla medzera
   cez pol palca. */
.polozky th.c:first-child, .polozky td.c:first-child { width: 34px; padding-right: 2px; }
.nazov { font-weight: 600; }
.doplnok { font-size: 11px; color: var(--slabe); }
.doplnok b { font-weight: 600; }
/* Podrobnosti riadku - vlastny riadok cez celu sirku, odlisene
   pozadim. Horna ciara sa rusi, aby drzali s poloziekou pohromade. */
.polozky tr.detail > td { border-top: none; background: var(--pas);
                          padding-top: 2px; padding-bottom: 6px; }
.polozky tr.detail > td:first-child { background: none; }
/* Odpocet zalohy nie je tovar - ma vlastny podklad a kurzivu. */
.polozky tr.zaloha > td { background: #f7f3e8; font-style: italic; }
/* POLOZKA AKO BLOK, NIE AKO RIADOK TABULKY. (23.10.2026)
   Nazov dostane celu sirku - v osemstlpcovej tabulke mu zostalo
   asi 70 bodov a lamal sa na pat riadkov. Cisla a podrobnosti su
   pod nim, kazde cez celu sirku. */
.polozkyZoz { margin-top: 2px; }
.pol { border-bottom: 1px solid var(--ciara); padding: 7px 0 8px 0; }
.pol:last-child { border-bottom: none; }
.polHlava { display: flex; gap: 8px; align-items: baseline; }
/* Poradie je uzke a nemenne - nazov zacina vzdy na tom istom mieste. */
.polC { color: var(--slabe); font-size: 11px; min-width: 20px;
        flex: 0 0 auto; text-align: right; }
.polHlava .nazov { flex: 1 1 auto; }
/* Podrobnosti o kus nizsie a slabsie - su to udaje k polozke,
   nie polozka sama. */
.polDet { margin-top: 3px; padding-left: 28px; }
.polDet .doplnkyTab { margin-top: 2px; }
/* Prve pasmo (cisla) ma rovnake odsadenie ako podrobnosti, aby
   vsetko pod nazvom zacinalo na jednej zvislici. */
.pol > .doplnkyTab { margin-left: 24px; }
.pol > .doplnok { margin-left: 24px; }
/* MRIEZKA NIE JE ODSADENA. (27.10.2026, JKL: zacat s kodom asi o cm
   vlavo a zmesti sa to.) Podrobnosti aj nazov
   odsadene zostavaju - tam to drzi zvislicu pod cislom polozky - ale
   cisla potrebuju kazdy bod sirky, ktory sa da ziskat, a zaciatok na
   lavom okraji im neublizi: prvy stlpec je kod, nie text na citanie. */
.pol > .cisla { margin-left: 0; width: 100%; }
/* Odpocet zalohy nie je tovar - ma vlastny podklad a kurzivu. */
.pol.zaloha { background: #f7f3e8; font-style: italic; }
/* ROZSIRENY FORMAT - ciarove kody a strany za dokladom. */
/* Kratke udaje polozky: riadok popiskov a pod nim riadok hodnot.
   Pri siedmich udajoch to je rozdiel osem riadkov proti dvom. */
/* O PIXEL MENSIE PISMO A UZSIE ODSADENIE. (27.10.2026, zadal JKL -
   roztiahnut riadok o 3-4 znaky vlavo a pismo o pixel mensie.)
   Po pridani stlpca s cenou po zlave sa riadok potreboval zmestit;
   tychto par bodov staci a citatelnost neberie.
   POZOR: toto je VERBATIM retazec - uvodzovky sa sem nepisu, musia
   sa zdvojit. Prave na tom tento preklad raz padol. */
.doplnkyTab { border-collapse: collapse; margin-top: 3px; font-size: 10px; }
.doplnkyTab td { padding: 0 9px 0 0; white-space: nowrap; vertical-align: top; }
.doplnkyTab tr.hlav td { color: var(--slabe); font-size: 9px; }
/* MRIEZKA CISEL POLOZKY - pevne sirky, aby si stlpce odpovedali
   pod sebou aj ked kazda polozka je vlastna tabulka. Sirky su
   v colgroup, ktory sklada m_Mriezka; table-layout: fixed je to,
   co ich naozaj vynuti. Cisla doprava aj s hlavickou. */
.cisla { table-layout: fixed; width: 100%; border-collapse: collapse;
         margin-top: 3px; font-size: 10px; }
.cisla td { padding: 0 6px 0 0; white-space: nowrap; vertical-align: top;
            overflow: hidden; text-overflow: ellipsis; }
/* ODSADENIE AJ SPRAVA. (27.10.2026, JKL hlasil, ze sa zrazilo
   mnozstvo a MJ.) Stlpec zarovnany doprava koncil presne na hranici
   bunky a nasledujuci text zacinal hned za nou, takze v hlavicke
   stalo MnozstvoMJ a v hodnotach 1.00rok. Preto ma prave odsadenie
   aj on; posledny stlpec ho nema, nech cislo konci na okraji
   tabulky. */
.cisla td.r { text-align: right; padding: 0 10px 0 6px; }
.cisla td.r:last-child { padding-right: 0; }
.cisla tr.hlav td { color: var(--slabe); font-size: 9px; }
.kod { margin-top: 4px; }
/* Pay by square - kod vlavo, tie iste udaje pismom vedla neho. */
.qrRiadok { display: flex; gap: 18px; align-items: flex-start; }
.qrObr { flex: 0 0 auto; }
.qrUdaje { flex: 1 1 auto; }
.qrTab { border-collapse: collapse; }
.qrTab td { padding: 1px 14px 1px 0; vertical-align: top; }
.qrTab td.k { color: var(--slabe); white-space: nowrap; }
.ciarkod { display: block; }
/* NOVA STRANA - a nielen pri tlaci. Na obrazovke sa sekcie zlievali
   do jedneho dlheho pasu a nebolo vidiet, ze su to samostatne strany;
   ciara a odstup to oddelia aj tam. */
.novaStrana { break-before: page; page-break-before: always;
              margin-top: 26px; padding-top: 18px;
              border-top: 3px double var(--ciara); }
@media print { .novaStrana { margin-top: 0; padding-top: 0; border-top: none; } }
.podtitul { font-weight: 600; margin: 14px 0 6px 0; }
.skupina { margin-bottom: 14px; }
.skupinaHlava { font-weight: 600; padding: 4px 0; border-bottom: 1px solid var(--ciara); }
.sarzaRiadok { margin-bottom: 12px; }
.sarzaHlava { font-weight: 600; padding: 4px 0; border-bottom: 1px solid var(--ciara); }
/* ROZOSTUP MEDZI KODMI. (21.10.2026, ziadal JKL.) Kody stali tesne
   vedla seba a dva susedne splyvali do jedneho pasu ciar - citacka aj
   oko potrebuju medzi nimi tiche pasmo. Samotny gap nestacil, lebo ho
   starsie prehliadace ignoruju; preto je rezerva aj v margin kazdej
   polozky. */
.kody { display: flex; flex-wrap: wrap; gap: 18px 22px; margin-top: 8px; }
.kodPolozka { border: 1px solid var(--ciara); padding: 8px 14px; text-align: center;
              margin: 0 11px 9px 0; background: #fff; }
.kodPopis { font-size: 10px; color: var(--slabe); margin-top: 3px; }
.slabe { font-weight: 400; color: var(--slabe); }
.rozpis { margin-top: 4px; }
/* SUMAR SA ZAROVNAVA DOPRAVA.
   Tabulka ma inak width:100%, takze popisky zacinali hned za rekapitulaciou
   DPH vedla nej a oba bloky sa opticky zlievali. width:auto ju zmrstí na
   obsah a margin-left:auto odtlaci k pravemu okraju. */
.sumar .udaje { width: auto; margin-left: auto; }
.sumar .udaje td { padding: 3px 0; }
.sumar .udaje td.k { padding-right: 16px; }
/* Miesto na stovky milionov - suma 999 999 999,00 EUR sa nesmie zalomit
   ani rozhodit stlpce. */
.sumar .udaje td.v { white-space: nowrap; min-width: 36mm; }
.sumar .celkom td { border-top: 2px solid var(--tmave); font-size: 15px;
                    font-weight: 700; padding-top: 6px; }
.pozn { margin: 4px 0; white-space: pre-line; }
.nic { color: var(--slabe); }
.chyba { color: #b91c1c; font-weight: 600; }
.patka { margin-top: 18px; padding-top: 8px; border-top: 1px solid var(--ciara);
         font-size: 11px; color: var(--slabe); }
.drobne { font-style: italic; }
@media print {
  body { background: #fff; padding: 0; }
  .doklad { border: 0; max-width: none; padding: 0; }
  .polozky thead th { background: none; }
  .strana, .blok, tr { break-inside: avoid; page-break-inside: avoid; }
}
";
    }
}
