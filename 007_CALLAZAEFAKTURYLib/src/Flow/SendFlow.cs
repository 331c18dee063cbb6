/*
 * Sends one business document as a UBL XML. m_Send may first generate the XML through
 * EfmXmlGenerator, then read it from the Peppol input directory and apply rule sets and
 * attachments through OverrideApplier. It then may merge lines, writes the result to an output
 * directory, records it in the FXMLIO table, validates it through a _kurier scenario and runs the
 * send scenario. Configuration comes through public p_ properties set after construction;
 * m_PrevezmiGenerovanie copies the generation settings from a Nastavenia object and must run
 * before m_Send if generation is wanted. Every query here builds its SQL through _sql.m_GetSelect
 * with a placeholder dictionary, and the file name from ECM3 ties ECM3, the disk and the FXMLIO
 * row together. Step timings go to SendResult.p_Casy through one shared Stopwatch, and most
 * non-fatal problems become warnings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Efm;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Xml;
using Newtonsoft.Json;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Hlavny postup odoslania dokladu.
    ///
    ///   0. generovanie XML                - volitelne, podla U_CALLAZA_GENXML
    ///   1. nacitat pravidla               - z E_FEXTSPP
    ///   2. aplikovat pravidla a prilohy   - XPath -> hodnota (OverrideApplier)
    ///   3. kumulacia riadkov
    ///   4. zapisat vystupny XML
    ///   5. ulozit do @CALLAZA_FXMLIO + prilohy
    ///   6. aktualizacia ECM2/ECM3         - pred validaciou
    ///   7. validacia vystupu              - scenar VALIDATE_post_mod
    ///   8. odoslat                        - KurierApi scenar, vysledok zapisat
    /// </summary>
    public class SendFlow
    {
        /// <summary>
        /// Shared connection used by every query in this class and handed to the repositories; this
        /// class never opens or closes it, so the caller must keep it usable for the whole m_Send.
        /// </summary>
        private readonly IDbConnection _con;
        /// <summary>
        /// Turns named query keys such as "SelectEcmStav" into SQL text, filling placeholders from
        /// a dictionary.
        /// </summary>
        private readonly SqlSourceProvider _sql;
        /// <summary>
        /// May be null: validation is then skipped, and step 8 of m_Send throws instead of sending.
        /// </summary>
        private readonly IKurierApiClient _kurier;
        /// <summary>
        /// Chooses the Hana or the other branch in the generator constructor, in identifier quoting
        /// in m_Prefix and in table naming.
        /// </summary>
        private readonly DbPlatform _platform;
        /// <summary>
        /// Company database name, never null after construction; m_Prefix quotes it for queries,
        /// and it is passed to _kurier as the database of each scenario run.
        /// </summary>
        private readonly string _sCompanyDb;
        // urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2
        private const string i_sNsCacGen = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        // urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2
        private const string i_sNsCbcGen = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
 
        #region Public (B1 procedure) surface

        /// <summary>Cesta k adresaru Peppol. Ked nie je, zisti sa cez PeppolPaths.</summary>
        public string p_PeppolDir { get; set; } // C:\_CALLAZA\Peppol

        /// <summary>Server, na ktorom bezi scenar.</summary>
        public string p_AppServer { get; set; }

        /// <summary>Meno scenara odoslania. Ak je prazdne, odoslanie skonci chybou.</summary>
        public string p_Scenar { get; set; } // "INVAPI"


        /// <summary>Rezim ukladania obsahu XML do @CALLAZA_FXMLIO.</summary>
        public string p_ObsahRezim { get; set; }
        /// <summary>
        /// Line-merge mode: "D" reads it from the document, "O" from the business partner (falling
        /// back to the document when the partner says "D"), and any other value is used directly;
        /// see m_RezimKumulacie.
        /// </summary>
        public string p_Kumulacia { get; set; }

        /// <summary>
        /// A fixed list handed to KumulaciaRiadkov; when it is null, p_KumulSucetZdroj is asked
        /// instead, but only for an active merge mode.
        /// </summary>
        public IList<string> p_KumulSucet { get; set; }
        /// <summary>
        /// Providers called lazily; each is invoked only when the resolved merge mode is non-empty
        /// and not "N", so their work is not done when merging is off.
        /// </summary>
        public Func<IList<string>> p_KumulSucetZdroj { get; set; }
        public Func<string> p_KumulCenaZdroj { get; set; }
        public Func<IList<string>> p_KumulZoznamZdroj { get; set; }

        /// <summary>Ulozit povodne aj vysledne XML do @CALLAZA_FXMLIO.</summary>
        public bool p_ZapisovatFxmlio { get; set; }

        /// <summary>
        /// Doplnit prilohy podla pravidel typu File.
        /// Default TRUE.
        /// </summary>
        public bool p_PrilohyPovolene { get; set; }

        /// <summary>
        /// Prilohy s pdf koncovkou, ktore este nie su PDF, previest na PDF.
        /// Default FALSE.
        /// </summary>
        public bool p_PrevodNaPdf { get; set; }

        /// <summary>
        /// Nastavenia zo @CALLAZA_FNAS - pouzivaju sa na vyhodnotenie identifikatorov.
        /// </summary>
        public Nastavenia p_Nastavenia { get; set; }

        /// <summary>
        /// Ulozit obsah priloh do @CALLAZA_FXMLIO.
        /// </summary>
        public bool p_UkladatPrilohy { get; set; }

        /// <summary>
        /// Doklad len pripravit - vygenerovat, upravit a validovat XML,
        /// prilohy sa do @CALLAZA_FXMLIO nezapisuju a na Kurier API sa neposiela.
        /// </summary>
        public bool p_LenPripravit { get; set; }

        /// <summary>
        /// Volane po vygenerovani XML a pred validaciou - zapis do ECM2/ECM3.
        /// </summary>
        public Action<SendResult> p_PredValidaciou { get; set; }

        /// <summary>Spustit validaciu vystupu (scenar VALIDATE_post_mod). Default TRUE.</summary>
        public bool p_Validovat { get; set; }

        /// <summary>Rezim dokladu (napr. TEST).</summary>
        public string p_Mod { get; set; }

        /// <summary>Validator pouzity v testovacom rezime, ak scenar pre posta+rezim neexistuje (default SFT).</summary>
        public string p_ZaloznyValidator { get; set; }

        /// <summary>Databaza so scenarmi; ak je prazdna, ziadny validacny scenar sa nenajde.</summary>
        public string p_CommonDb { get; set; }

        /// <summary>Opcia U_CALLAZA_FLOCAL pre odoslanie. Default FALSE.</summary>
        public bool p_LokalnaInstalacia { get; set; }

        /// <summary>Opcia U_CALLAZA_FEND pre odoslanie. Default FALSE.</summary>
        public bool p_ExpediciaEnd { get; set; }

        /// <summary>
        /// Validovat aj VSTUPNE XML. Default FALSE.
        /// </summary>
        public bool p_ValidovatAjVstup { get; set; }

        /// <summary>Explicitny validacny scenar.</summary>
        public string p_ScenarValidacia { get; set; }

        #endregion

        /// <summary>
        /// a_con and a_sql are required, while _kurier may be null; a null company name is stored
        /// as an empty string.
        /// </summary>
        public SendFlow(IDbConnection a_con, SqlSourceProvider a_sql, IKurierApiClient a_kurier, DbPlatform a_platform, string a_sCompanyDb)
        {
            if (a_con == null)    { throw new ArgumentNullException(nameof(a_con)); }
            if (a_sql == null)    { throw new ArgumentNullException(nameof(a_sql)); }

            _con = a_con;
            _sql = a_sql;
            _kurier = a_kurier;
            _platform = a_platform;
            _sCompanyDb = a_sCompanyDb ?? "";

            // Defaulty:
            p_ObsahRezim = "V";
            // Defaults: content mode "V", with FXMLIO writing, output validation and attachments
            // switched on; every other bool starts false and every other string null.
            p_ZapisovatFxmlio = true;
            p_Validovat = true;        // scenar VALIDATE_post_mod
            p_PrilohyPovolene = true;
            p_ZaloznyValidator = "SFT";
        }

        // ------------------------------------------------------------------
        // prilohy
        // ------------------------------------------------------------------

        /// <summary>Zapise prilohy do @CALLAZA_FXMLIO. Prazdny vysledok = vsetko prebehlo dobre.</summary>
        private string m_ZapisPrilohy(XmlIoRepository a_io, string a_sCode, SqlAttachmentSource a_pril)
        {
            // In prepare-only mode nothing is stored, and the empty string counts as success for
            // the caller in m_Send.
            if (p_LenPripravit) { return ""; }

            // No attachments from the last apply run also counts as success.
            if (a_pril == null || a_pril.p_Posledne == null || a_pril.p_Posledne.Count == 0) { return ""; }

            // Three parallel lists, one entry per attachment in the same order, which
            // m_InsertPrilohy receives together; their indexes must stay aligned.
            var aNazvy = new List<string>();
            var aObsahy = new List<string>();
            var aIaky = new List<bool>();

            foreach (AttachmentItem aPril in a_pril.p_Posledne)
            {
                aNazvy.Add(aPril.p_FileName ?? "");
                aIaky.Add(aPril.p_Odoslana);
                // Content is read only when storing attachment content is enabled and the
                // attachment was actually sent; otherwise a null keeps the indexes aligned.
                if (!p_UkladatPrilohy || !aPril.p_Odoslana) { aObsahy.Add(null); }
                else
                {
                    // A read failure stores null content instead of aborting, so one unreadable
                    // file does not stop the others from being recorded.
                    try { aObsahy.Add(Convert.ToBase64String(File.ReadAllBytes(aPril.p_FullPath))); }
                    catch { aObsahy.Add(null); }
                }
            }

            // Whatever text m_InsertPrilohy returns goes back to m_Send, which treats a non-empty
            // string as a warning.
            return a_io.m_InsertPrilohy(a_sCode, aNazvy, aObsahy, aIaky, p_UkladatPrilohy);
        }

        // ------------------------------------------------------------------
        // generovanie XML v SPP
        // ------------------------------------------------------------------

        /// <summary>Generovanie XML: Y = do adresara Peppol, T = do adresara generovanych XML.</summary>
        public string p_GenXml { get; set; }

        /// <summary>Generovat XML aj vtedy, ked uz existuje a doklad nie je v chybe.</summary>
        public bool p_VzdyGenerovat { get; set; }

        /// <summary>SPP pre faktury.</summary>
        public string p_SppMarketing { get; set; }

        /// <summary>SPP pre dobropisy (typ 14).</summary>
        public string p_SppDobropis { get; set; }

        /// <summary>Maska mena vytvaraneho XML (@CALLAZA_FNAS.U_CALLAZA_NXML).</summary>
        public string p_MaskaXml { get; set; }

        /// <summary>
        /// Returns the full path of the XML to send, or null when generation is off (mode neither Y
        /// nor T) so that m_Send falls back to the ECM3 file name; throws on a non-numeric type, a
        /// missing SPP or a failed generation.
        /// </summary>
        private string m_VygenerujXml(DocumentContext a_doc, string a_sPeppolDir, SendResult a_res)
        {
            string sMod = (p_GenXml ?? "").Trim().ToUpperInvariant();
            if (sMod != "Y" && sMod != "T") { return null; }

            int iTyp;
            if (!int.TryParse((a_doc.p_ObjType ?? "").Trim(), out iTyp))
            {
                throw new Exception("Generovanie XML: typ dokladu '" + a_doc.p_ObjType + "' nie je cislo.");
            }
            // Object type 14 uses the credit-note SPP and every other type the invoice SPP; e.g.
            // type 13 with p_SppMarketing empty throws just below.
            string sSpp = (iTyp == 14) ? p_SppDobropis : p_SppMarketing;
            if (string.IsNullOrEmpty(sSpp))
            {
                throw new Exception("Generovanie XML je zapnute (U_CALLAZA_GENXML = " + sMod + "), ale nie je nastavene, ktorym SPP sa ma doklad typu " + iTyp + " generovat.");
            }

            // Mode T writes to the generated-XML directory derived by PeppolPaths, mode Y directly
            // into the Peppol directory.
            string sDir = (sMod == "T") ? PeppolPaths.m_GenerovanyAdresar(a_sPeppolDir) : a_sPeppolDir;

            // Meno suboru sa zhoduje s tym, ktore je zapisane v ECM3 (m_ExportFile).
            string sNainstalovane = null;
            // A failing query is treated like a missing name, so the generator then takes the name
            // from the mask.
            try { sNainstalovane = m_ExportFile(a_doc); }
            catch { sNainstalovane = null; }
            if (string.IsNullOrEmpty(sNainstalovane)) { sNainstalovane = null; } // null = meno suboru urci generator podla masky

            // Existujuce XML sa prevezme, ked doklad nie je v chybe a nebol validaciou zamietnuty.
            if (sNainstalovane != null && !p_VzdyGenerovat)
            {
                string sExistujuce = Path.Combine(sDir, sNainstalovane);
                // Reuse needs all three: a name recorded in ECM3, an existing file and a document
                // not in error state.
                if (File.Exists(sExistujuce) && !m_JeVChybe(a_doc))
                {
                    // A file whose last validation was N is regenerated even so; otherwise the
                    // same rejected XML would be validated again on every run.
                    if (m_NeplatneANeodoslane(a_doc))
                    {
                        a_res.p_Varovania.Add("XML '" + sNainstalovane + "' uz existuje, ale posledna validacia ho zamietla a doklad neodisiel - generuje sa ZNOVA.");
                    }
                    else
                    {
                        // p_XmlPrevzate tells the caller the file was reused; the empty-element
                        // and line checks at the end of this method are skipped on this path.
                        a_res.p_XmlPrevzate = true;
                        a_res.p_Varovania.Add("XML uz existuje a doklad nie je v chybovom stave - negeneruje sa znova, berie sa '" + sNainstalovane + "'.");
                        return sExistujuce;
                    }
                }
            }

            // On Hana the generator gets a connection factory and, below, the company schema;
            // elsewhere it gets the connection string directly.
            EfmXmlGenerator clsGen = (_platform == DbPlatform.Hana)
                ? new EfmXmlGenerator(EfmDbType.Hana, () => (DbConnection)DbTovaren.m_Spojenie(_platform, _sConnectionStringPreGen), p_SppAdresar)
                : new EfmXmlGenerator(_sConnectionStringPreGen, p_SppAdresar);
            if (_platform == DbPlatform.Hana) { clsGen.DbSchema = _sCompanyDb; }
            try
            {
                // A _EFMDEBUG subdirectory, if present, turns on generator debug output; errors
                // here are ignored because debug output is optional.
                string sDebug = Path.Combine(sDir, "_EFMDEBUG");
                if (System.IO.Directory.Exists(sDebug)) { clsGen.DebugDirectory = sDebug; }
            }
            catch { }

            // A file-name pattern is only needed when ECM3 had no name; with a name, the generator
            // receives that name directly.
            if (sNainstalovane == null)
            {
                string sMaska = (p_MaskaXml ?? "").Trim();
                if (sMaska.Length > 0)
                {
                    // The mask from the settings is converted to the generator's pattern syntax by
                    // EfmMaska.m_NaGenerator.
                    string sMena = EfmMaska.m_NaGenerator(sMaska);
                    clsGen.FileNamePattern = sMena;
                }
                else
                {
                    a_res.p_Varovania.Add("Maska mena vytvaraneho XML nie je nastavena (@CALLAZA_FNAS.U_CALLAZA_NXML), pouzije sa predvolba generatora '{OADM/TaxIdNum}_{ObjAbbrev} {ODOC/DocNum}.xml'.");
                }
            }

            // Filter tokens: the two line filters become "Y" when empty, the other two are passed
            // trimmed and may stay empty.
            clsGen.Tokens["EF100R"] = m_AnoKedPrazdne(p_Ef100R);   // default Y
            clsGen.Tokens["EF0JC"]  = m_AnoKedPrazdne(p_Ef0Jc);    // default Y
            clsGen.Tokens["EFZAK"]  = (p_EfZak ?? "").Trim();
            clsGen.Tokens["EFSNS"]  = (p_EfSns ?? "").Trim();

            // The last argument is null unless ECM3 had a name; with null, the pattern or the
            // generator default decides the file name.
            EfmResult clsV = clsGen.Generate(iTyp, a_doc.p_DocEntry, sSpp, sDir, sNainstalovane);

            // Generator warnings are kept even when generation fails, since they are copied before
            // the success check.
            foreach (string sW in clsV.Warnings) { a_res.p_Varovania.Add("generovanie: " + sW); }
            if (!clsV.Success)
            {
                throw new Exception("Generovanie XML zlyhalo: " + string.Join("; ", new List<string>(clsV.Errors).ToArray()));
            }

            // Post-processing on the freshly generated file: empty elements are stripped and saved
            // first, then the result is checked for NaN, unscaled quantities and missing lines.
            m_OdstranPrazdne(clsV.FilePath, a_res);
            m_KontrolaRiadkov(clsV.FilePath, a_res);
            return clsV.FilePath;
        }

        /// <summary>
        /// Zo vygenerovaneho XML odstrani prazdne elementy (bez deti a bez textu).
        /// PEPPOL prazdny element nepripusta.
        /// Opakuje sa, lebo po zmazani deti moze cely rodic ostat prazdny.
        /// </summary>
        private static void m_OdstranPrazdne(string a_sSubor, SendResult a_res)
        {
            // A missing file is skipped silently; any later exception only adds a warning, and the
            // file is left as it was.
            if (string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor)) { return; }
            try
            {
                var xd = new System.Xml.XmlDocument();
                // Whitespace is preserved so the saved file keeps its layout; the whitespace node
                // in front of each removed element is dropped separately below.
                xd.PreserveWhitespace = true;
                xd.Load(a_sSubor);

                var aOdstranene = new List<string>();

                // At most five passes: each pass removes the current empty leaves, which can turn
                // a parent into the next empty leaf; e.g. a cac:Party whose only child is an empty
                // cbc:Name goes in the second pass. A chain of empty ancestors deeper than five
                // levels is removed only up to that depth.
                for (int aji = 0; aji < 5; aji++)
                {
                    var aPrazdne = new List<System.Xml.XmlNode>();
                    System.Xml.XmlNodeList aVsetky = xd.SelectNodes("//*");
                    if (aVsetky == null) { break; }

                    foreach (System.Xml.XmlNode aNode in aVsetky)
                    {
                        if (aNode == xd.DocumentElement) { continue; } // koren nikdy
                        // An element counts as empty only with no element children and no
                        // non-whitespace text; attributes do not keep it, so an element holding
                        // only attributes is removed too.
                        bool lMaDieta = false;
                        foreach (object aCh in aNode.ChildNodes)
                        {
                            if (((System.Xml.XmlNode)aCh).NodeType == System.Xml.XmlNodeType.Element) { lMaDieta = true; break; }
                        }
                        if (lMaDieta) { continue; }
                        if (aNode.InnerText.Trim().Length > 0) { continue; }
                        aPrazdne.Add(aNode);
                    }

                    // Stops early once a pass finds nothing more to remove.
                    if (aPrazdne.Count == 0) { break; }
                    foreach (System.Xml.XmlNode aNode in aPrazdne)
                    {
                        // Skips a node that is no longer attached to a parent.
                        if (aNode.ParentNode == null) { continue; }
                        // Captured before removal, because after RemoveChild the node no longer
                        // has a sibling.
                        System.Xml.XmlNode aMedzera = aNode.PreviousSibling;

                        // Each distinct name with its attributes is recorded once, for the warning
                        // text.
                        string sMeno = m_MenoSAtributmi(aNode);
                        if (!aOdstranene.Contains(sMeno)) { aOdstranene.Add(sMeno); }

                        aNode.ParentNode.RemoveChild(aNode);

                        // odstrani sa medzera pred elementom (inak ostanu po
                        // odstranenych elementoch prazdne riadky v subore)
                        if (aMedzera != null && aMedzera.ParentNode != null)
                        {
                            if (aMedzera.NodeType == System.Xml.XmlNodeType.Whitespace || aMedzera.NodeType == System.Xml.XmlNodeType.SignificantWhitespace)
                            {
                                aMedzera.ParentNode.RemoveChild(aMedzera);
                            }
                        }
                    }
                }

                // When nothing was removed, the file is not rewritten.
                if (aOdstranene.Count == 0) { return; }

                // The file is overwritten in place with the cleaned document.
                xd.Save(a_sSubor);
                a_res.p_Varovania.Add("generovanie: odstranene prazdne elementy (" + aOdstranene.Count.ToString(CultureInfo.InvariantCulture) + "): " + string.Join(", ", aOdstranene.ToArray()) + " - PEPPOL prazdny element nepripusta.");
            }
            catch (Exception aEx)
            {
                a_res.p_Varovania.Add("generovanie: prazdne elementy sa nepodarilo odstranit, pokracuje sa s povodnym XML: " + aEx.Message);
            }
        }

        /// <summary>Cele meno elementu s jeho atributmi, napr. "AdditionalDocumentReference [cbc:ID=&quot;Y&quot;]".</summary>
        private static string m_MenoSAtributmi(System.Xml.XmlNode a_n)
        {
            // Elements without attributes are listed by name only; otherwise the attributes are
            // joined by spaces, e.g. x with a="1" and b="2" gives x [a="1" b="2"].
            if (a_n.Attributes == null || a_n.Attributes.Count == 0) { return a_n.Name; }
            var aA = new System.Text.StringBuilder();
            foreach (System.Xml.XmlAttribute aAtt in a_n.Attributes)
            {
                if (aA.Length > 0) { aA.Append(' '); }
                aA.Append(aAtt.Name).Append("=\"").Append(aAtt.Value).Append('"');
            }
            return a_n.Name + " [" + aA.ToString() + "]";
        }

        /// <summary>
        /// Kontrola vygenerovaneho XML: hodnoty NaN, nescaleovane mnozstva a doklad bez riadkov.
        /// </summary>
        private void m_KontrolaRiadkov(string a_sSubor, SendResult a_res)
        {
            // Only adds warnings: nothing here blocks sending, and any exception is swallowed.
            try
            {
                if (string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor)) { return; }
                string sXml = File.ReadAllText(a_sSubor, Encoding.UTF8);

                // A plain substring search over the whole text, so "NaN" anywhere, even inside a
                // name or a note, triggers the warning.
                if (sXml.IndexOf("NaN", StringComparison.Ordinal) >= 0)
                {
                    a_res.p_Varovania.Add("VYGENEROVANE XML OBSAHUJE 'NaN' - generator nedokazal precitat cislo a zapisal ho ako text. Taky doklad sa NESMIE odoslat." + m_PrvyRiadok(sXml));
                }

                // The scale check runs before the early return below, so it also covers documents
                // that do have lines.
                m_KontrolaMierky(sXml, a_res);
                // Substring test: any occurrence of InvoiceLine or CreditNoteLine counts as having
                // lines.
                if (sXml.IndexOf("InvoiceLine", StringComparison.Ordinal) >= 0 || sXml.IndexOf("CreditNoteLine", StringComparison.Ordinal) >= 0) { return; }

                a_res.p_Varovania.Add(
                    "VYGENEROVANE XML NEMA ANI JEDEN RIADOK - taky doklad validaciou neprejde. " +
                    "Riadky vyhadzuju filtre @CALLAZA_FNAS: U_CALLAZA_EF0JC = '" + p_Ef0Jc + "' (riadky s nulovou jednotkovou cenou), " +
                    "U_CALLAZA_EF100R = '" + p_Ef100R + "' (riadky so 100 % zlavou). Ked ich ma doklad vsetky, zostane prazdny.");
            }
            catch { }
        }

        /// <summary>Informativna stopa z prveho riadku dokladu.</summary>
        private static string m_PrvyRiadok(string a_sXml)
        {
            // Builds a suffix with quantity, line amount and price of the first invoice or
            // credit-note line in the UBL namespaces, or returns an empty string when there is no
            // line or parsing fails.
            try
            {
                var aD = new System.Xml.XmlDocument();
                aD.LoadXml(a_sXml);
                var aNs = new System.Xml.XmlNamespaceManager(aD.NameTable);
                aNs.AddNamespace("cac", i_sNsCacGen);
                aNs.AddNamespace("cbc", i_sNsCbcGen);

                System.Xml.XmlNode aR = aD.SelectSingleNode("//cac:InvoiceLine | //cac:CreditNoteLine", aNs);
                if (aR == null) { return ""; }
                return "   (prvy riadok: mnozstvo " + m_Hodnota(aR, "cbc:InvoicedQuantity | cbc:CreditedQuantity", aNs) + ", suma " + m_Hodnota(aR, "cbc:LineExtensionAmount", aNs) + ", cena " + m_Hodnota(aR, "cac:Price/cbc:PriceAmount", aNs) + ")";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Trimmed text of the first match under a_el, or the text "(nie je)" when the path matches
        /// nothing.
        /// </summary>
        private static string m_Hodnota(System.Xml.XmlNode a_el, string a_sXPath, System.Xml.XmlNamespaceManager a_ns)
        {
            System.Xml.XmlNode aN = a_el.SelectSingleNode(a_sXPath, a_ns);
            return (aN == null) ? "(nie je)" : aN.InnerText.Trim();
        }

        /// <summary>
        /// Zachyti nescaleovane mnozstva. V SAPe ma Quantity siest desatinnych miest
        /// a ked ho generator nevydeli, 24 sa v XML objavi ako 24000000.
        /// </summary>
        private static void m_KontrolaMierky(string a_sXml, SendResult a_res)
        {
            try
            {
                var aD = new System.Xml.XmlDocument();
                aD.LoadXml(a_sXml);
                var aNs = new System.Xml.XmlNamespaceManager(aD.NameTable);
                aNs.AddNamespace("cac", i_sNsCacGen);
                aNs.AddNamespace("cbc", i_sNsCbcGen);

                int iPodozrive = 0; int iSpolu = 0;
                foreach (System.Xml.XmlNode aR in aD.SelectNodes("//cac:InvoiceLine | //cac:CreditNoteLine", aNs))
                {
                    iSpolu++;
                    decimal dQ;
                    // A line is suspicious when its quantity is at least 1,000,000 and an exact
                    // multiple of it: 24000000 and 1000000 match, 1500000 does not. A quantity
                    // that fails to parse counts in the total but never as suspicious.
                    if (decimal.TryParse(m_Hodnota(aR, "cbc:InvoicedQuantity | cbc:CreditedQuantity", aNs), NumberStyles.Float, CultureInfo.InvariantCulture, out dQ) && dQ >= 1000000m && dQ % 1000000m == 0) { iPodozrive++; }
                }
                // One suspicious line is enough for the warning, which reports suspicious lines
                // out of all lines.
                if (iPodozrive == 0 || iSpolu == 0) { return; }
                a_res.p_Varovania.Add(
                    "MNOZSTVA VO VYGENEROVANOM XML VYZERAJU NESCALEOVANE: " + iPodozrive.ToString() + " z " + iSpolu.ToString() +
                    " riadkov ma mnozstvo delitelne milionom. SAP drzi Quantity so siestimi desatinnymi miestami, " +
                    "takze takto vyzera 24 zapisane ako 24000000." + m_PrvyRiadok(a_sXml));
            }
            catch { }
        }

        // ------------------------------------------------------------------
        // kontrola ECM3 pred generovanim
        // ------------------------------------------------------------------

        /// <summary>
        /// Doklad je v ECM3 v chybe (E/R) alebo stav nie je znamy - XML sa generuje znova.
        /// </summary>
        private bool m_JeVChybe(DocumentContext a_doc)
        {
            // Any doubt counts as error: a missing status row or a failed query returns true,
            // which makes m_VygenerujXml regenerate instead of reusing the file.
            try
            {
                string sSql = _sql.m_GetSelect("SelectEcmStav", m_DicDokladu(a_doc));
                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = sSql;
                    aCmd.CommandTimeout = 15;
                    object aVal = aCmd.ExecuteScalar();
                    if (aVal == null || aVal == DBNull.Value) { return true; }
                    string sStav = Convert.ToString(aVal).Trim();
                    // Status E or R, in any letter case, means error; any other value means the
                    // document is not in error.
                    return sStav.Equals("E", StringComparison.OrdinalIgnoreCase) || sStav.Equals("R", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { return true; }
        }

        /// <summary>
        /// Posledna validacia dokladu je zlyhanie (N). Take XML je validaciou uz zamietnute
        /// a bez noveho generovania by sa zacyklilo.
        /// </summary>
        private bool m_NeplatneANeodoslane(DocumentContext a_doc)
        {
            // The opposite default to m_JeVChybe: no row or a failed query returns false, so only
            // an explicit N forces regeneration.
            try
            {
                string sSql = _sql.m_GetSelect("SelectPoslednaValidacia", m_DicDokladu(a_doc));
                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = sSql;
                    aCmd.CommandTimeout = 15;
                    object aVal = aCmd.ExecuteScalar();
                    if (aVal == null || aVal == DBNull.Value) { return false; }
                    return string.Equals(Convert.ToString(aVal).Trim(), "N", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Empty or whitespace input becomes "Y"; anything else is returned trimmed, e.g. " N "
        /// gives "N".
        /// </summary>
        private static string m_AnoKedPrazdne(string a_s)
        {
            string sT = (a_s ?? "").Trim();
            return sT.Length == 0 ? "Y" : sT;
        }

        /// <summary>
        /// Connection string pre generator XML.
        /// </summary>
        public string _sConnectionStringPreGen { get; set; }

        /// <summary>Adresar SPP pre generator XML.</summary>
        public string p_SppAdresar { get; set; }

        // Filtre a cesty z @CALLAZA_FNAS.
        public string p_Ef100R { get; set; }
        public string p_Ef0Jc { get; set; }
        public string p_EfZak { get; set; }
        public string p_EfSns { get; set; }
        /// <summary>
        /// Passed to PeppolPaths.m_VstupnyAdresar in m_Send when p_PeppolDir is empty.
        /// </summary>
        public string p_CestaOdoslanie { get; set; }

        /// <summary>
        /// Prevezme nastavenia potrebne na generovanie XML.
        /// </summary>
        public void m_PrevezmiGenerovanie(Nastavenia a_nas, string a_sConnectionString, string a_sSppAdresar)
        {
            // A null settings object leaves every generation property unchanged.
            if (a_nas == null) { return; }
            p_GenXml = a_nas.p_GenXml;
            p_SppMarketing = a_nas.p_SppMarketing;
            p_SppDobropis = a_nas.p_SppDobropis;
            p_MaskaXml = a_nas.p_MaskaXml;
            p_Ef100R = a_nas.p_Ef100R;
            p_Ef0Jc = a_nas.p_Ef0Jc;
            p_EfZak = a_nas.p_EfZak;
            p_EfSns = a_nas.p_EfSns;
            p_CestaOdoslanie = a_nas.p_CestaOdoslanie;
            _sConnectionStringPreGen = a_sConnectionString;
            // The SPP directory is resolved through SppAdresar.m_Najdi instead of being stored as
            // given.
            p_SppAdresar = SppAdresar.m_Najdi(a_sSppAdresar);
        }

        // ------------------------------------------------------------------
        // zapisovanie casov postupu do SendResult
        // ------------------------------------------------------------------

        private static void m_Cas(SendResult a_res, string a_sCo, Stopwatch a_sw)
        {
            // Records the time since the last mark under a_sCo and restarts the shared stopwatch,
            // so consecutive calls measure consecutive steps; time between a step and its mark is
            // charged to the next recorded step.
            a_sw.Stop();
            // Stored as a two-element string array; m_Casy parses the second element back to a
            // number.
            a_res.p_Casy.Add(new[] { a_sCo, a_sw.ElapsedMilliseconds.ToString() });
            a_sw.Reset();
            a_sw.Start();
        }

        /// <summary>
        /// Runs the whole pipeline for one document; it returns without sending when output
        /// validation fails or p_LenPripravit is set, and throws on a missing file name, input
        /// file, client or send scenario.
        /// </summary>
        public SendResult m_Send(DocumentContext a_doc)
        {
            if (a_doc == null) { throw new ArgumentNullException(nameof(a_doc)); }

            // sw times the single steps and is restarted by m_Cas; swCelok runs for the whole call
            // and feeds the total in m_Casy.
            var clsOut = new SendResult();
            var sw = Stopwatch.StartNew();
            var swCelok = Stopwatch.StartNew();

            // Adresar vstupneho XML.
            string sPeppolDir = string.IsNullOrEmpty(p_PeppolDir)
                ? PeppolPaths.m_VstupnyAdresar(_con, _sql, _sCompanyDb, p_AppServer, p_CestaOdoslanie)
                : p_PeppolDir;

            // -------------------------------------------------------------- 0
            // Generovanie XML (EfmXmlGenerator).
            string sVygenerovane = m_VygenerujXml(a_doc, sPeppolDir, clsOut);
            // Non-null means generation ran or an existing file was reused; in both cases the
            // directory is taken from the returned path.
            if (sVygenerovane != null)
            {
                sPeppolDir = Path.GetDirectoryName(sVygenerovane);  // generator mohol zapisat do ineho adresara
                clsOut.p_VygenerovaneXml = sVygenerovane;
                m_Cas(clsOut, "generovanie XML", sw);

                // The ECM callback runs right after generation; its time is recorded unless it set
                // p_EcmNezapisane, and an exception only becomes a warning.
                if (p_PredValidaciou != null)
                {
                    try
                    {
                        p_PredValidaciou(clsOut);
                        if (!clsOut.p_EcmNezapisane) { m_Cas(clsOut, "zapis do ECM2/ECM3", sw); }
                    }
                    catch (Exception aEx)
                    {
                        clsOut.p_Varovania.Add("Zapis do ECM2/ECM3 po generovani sa nepodaril: " + aEx.Message);
                    }
                }
            }

            // Meno suboru musi byt to iste v ECM3 aj v @CALLAZA_FXMLIO.
            string sFileName = (sVygenerovane != null) ? Path.GetFileName(sVygenerovane) : m_ExportFile(a_doc);
            // Without generation the name must come from ECM3, and an empty name stops the send
            // with an exception; a failing ECM3 query also propagates from here.
            if (string.IsNullOrEmpty(sFileName)) { throw new Exception("K dokladu " + a_doc.p_ObjType + "/" + a_doc.p_DocEntry + " nie je v ECM3 ziadny exportovany subor (LogType 'R')."); }

            // Source details are informational only; a failure becomes a warning and the send
            // continues.
            try { clsOut.p_Zdroj = m_ZdrojXml(a_doc); }
            catch (Exception aEx) { clsOut.p_Varovania.Add("Podrobnosti o zdroji XML sa nepodarilo precitat: " + aEx.Message + "   (len do logu, na odoslanie to vplyv nema)"); }

            string sPathIn = Path.Combine(sPeppolDir, sFileName);
            // The input file must already exist in the directory, which may have been replaced by
            // the generator's directory above.
            if (!File.Exists(sPathIn)) { throw new Exception("XML subor sa na disku nenasiel: " + sPathIn); }
            clsOut.p_CestaVstup = sPathIn;

            // Read as UTF-8; this unmodified text is kept as sXmlIn and later stored as the input
            // XML of the FXMLIO row.
            string sXmlIn = File.ReadAllText(sPathIn, Encoding.UTF8);

            // -------------------------------------------------------------- 1
            // Pravidla.
            var pRepo = new FextsppRepository(_con, _sql, _sCompanyDb);
            // Keys are filled into the document context first, then the rule sets for that
            // document are loaded.
            pRepo.m_FillKeys(a_doc);
            IList<OverrideRuleSet> vPravidla = pRepo.m_Load(a_doc);
            m_Cas(clsOut, "nacitanie pravidiel", sw);

            // -------------------------------------------------------------- VST
            // Validacia vstupneho XML.
            if (p_ValidovatAjVstup && _kurier != null)
            {
                // Input validation uses the same scenario choice as output validation and runs on
                // the unmodified file in the input directory; it never blocks sending, since
                // m_Validuj returns true for input.
                string sScenarVst = m_VyberValidator(a_doc);
                if (!string.IsNullOrEmpty(sScenarVst))
                {
                    // A null repository is passed, so the input result is kept only in SendResult
                    // and not written to FXMLIO.
                    m_Validuj(a_doc, sPeppolDir, null, clsOut, sScenarVst, true, Path.GetFileName(sPathIn));
                    m_Cas(clsOut, "validacia vstupu (" + sScenarVst + ")", sw);
                }
            }

            // -------------------------------------------------------------- 2
            // Overrides a prilohy.
            var pResolver = new SqlValueResolver(_con, _sql, a_doc, _sCompanyDb);
            // The four line-filter settings become extra switches for SQL value resolution.
            pResolver.p_Doplnky = SqlValueResolver.m_Prepinace(p_Ef0Jc, p_Ef100R, p_EfZak, p_EfSns);
            var pApplier = new OverrideApplier(pResolver, new UblSequence());

            // The attachment source gets the input file path; its two flags must be set before
            // m_Apply uses it.
            var aPrilohy = new SqlAttachmentSource(_con, _sql, a_doc, _sCompanyDb, sPathIn);
            aPrilohy.p_PrilohyPovolene = p_PrilohyPovolene;
            aPrilohy.p_PrevodNaPdf = p_PrevodNaPdf;

            IList<IdentifikatorNalez> vNalez = null;
            string sKoren = null;
            // Identifier rules are evaluated only when settings were provided.
            if (p_Nastavenia != null)
            {
                // Sada identifikatorov ide pred ostatne pravidla.
                vNalez = Identifikatory.m_Vyhodnot(p_Nastavenia, pResolver);
                // The root element name, Invoice as fallback, lets the identifier set address the
                // right document type.
                sKoren = m_KorenXml(sXmlIn);
                OverrideRuleSet oMV = Identifikatory.m_Sada(vNalez, sKoren);
                // When m_Sada returns null, the rule list stays as loaded.
                if (oMV != null)
                {
                    var vVsetky = new List<OverrideRuleSet> { oMV };
                    vVsetky.AddRange(vPravidla);
                    vPravidla = vVsetky;
                }
            }

            // Applies every rule set to the input text and returns new XML with the list of
            // changes; aPrilohy is passed in here and read afterwards for attachment count, size
            // and the last attachment list.
            OverrideResult clsOvr = pApplier.m_Apply(sXmlIn, vPravidla, aPrilohy);
            m_Cas(clsOut, "pravidla a prilohy (" + clsOvr.p_Changes.Count + " zmien)", sw);

            // Only the targets of changes actually made go to the identifier log; an empty log
            // string leaves p_Identifikatory unset.
            if (vNalez != null)
            {
                var vCielov = new List<string>();
                foreach (OverrideChange oCh in clsOvr.p_Changes)
                {
                    if (!string.IsNullOrEmpty(oCh.p_Target)) { vCielov.Add(oCh.p_Target); }
                }
                string sLog = Identifikatory.m_DoLogu(vNalez, sKoren, vCielov);
                if (sLog.Length > 0) { clsOut.p_Identifikatory = sLog; }
            }

            // Changes, then override warnings, then resolver warnings are copied into the result
            // in that order.
            foreach (OverrideChange oCh in clsOvr.p_Changes) { clsOut.p_Zmeny.Add(oCh); }
            foreach (string sW in clsOvr.p_Warnings) { clsOut.p_Varovania.Add(sW); }
            foreach (string sW in pResolver.p_Warnings) { clsOut.p_Varovania.Add(sW); }

            clsOut.p_Sady = clsOvr.m_StampsText();

            // sXmlOut starts as the overridden XML and may be replaced by the merged version in
            // step 3.
            string sXmlOut = clsOvr.p_Xml;

            // -------------------------------------------------------------- 3
            // Kumulacia riadkov.
            string sKumul = m_RezimKumulacie(a_doc);
            // An explicitly set p_KumulSucet always wins over its provider.
            IList<string> vSucet = p_KumulSucet;
            if (vSucet == null && p_KumulSucetZdroj != null && sKumul.Length > 0 && sKumul != "N") { vSucet = p_KumulSucetZdroj(); }
            string sKumulCena = "";
            if (p_KumulCenaZdroj != null && sKumul.Length > 0 && sKumul != "N") { sKumulCena = p_KumulCenaZdroj(); }
            IList<string> vKumulZoznam = null;
            if (p_KumulZoznamZdroj != null && sKumul.Length > 0 && sKumul != "N") { vKumulZoznam = p_KumulZoznamZdroj(); }
            // KumulaciaRiadkov decides from the mode whether merging is on (p_Zapnuta); the three
            // branches below differ only in what they log and whether sXmlOut is replaced.
            var fKum = new KumulaciaRiadkov(sKumul, vSucet, sKumulCena, vKumulZoznam);
            if (fKum.p_Zapnuta)
            {
                KumulaciaVysledok fKr = fKum.m_Kumuluj(sXmlOut);
                foreach (string sW in fKr.p_Varovania) { clsOut.p_Varovania.Add(sW); }
                // p_BezZmeny means nothing was merged, so the XML from step 2 is kept and only the
                // line count is logged.
                if (!fKr.p_BezZmeny)
                {
                    sXmlOut = fKr.p_Xml;
                    clsOut.p_KumulPred = fKr.p_Pred;
                    clsOut.p_KumulPo = fKr.p_Po;
                    m_Cas(clsOut, "kumulacia riadkov (" + fKr.p_Pred + " -> " + fKr.p_Po + ", cena " + fKum.p_RezimCeny + ")", sw);
                }
                else { m_Cas(clsOut, "kumulacia riadkov (rezim " + sKumul + ", " + fKr.p_Pred + " riadkov, nezlucilo sa nic)", sw); }
            }
            else { m_Cas(clsOut, "kumulacia riadkov (vypnuta, rezim '" + sKumul + "')", sw); }

            // -------------------------------------------------------------- 4
            // Zapis vystupneho XML.
            string sPeppolDirOut = PeppolPaths.m_VystupnyAdresar(sPeppolDir);
            // The output directory is derived from the input directory and created on demand.
            if (!Directory.Exists(sPeppolDirOut)) { Directory.CreateDirectory(sPeppolDirOut); }

            // The output keeps the input file name, the name that ECM3 and the FXMLIO row refer
            // to.
            string sPathOut = Path.Combine(sPeppolDirOut, sFileName);
            // Written as UTF-8 without a byte-order mark; an existing file of the same name is
            // overwritten.
            File.WriteAllText(sPathOut, sXmlOut, new UTF8Encoding(false));
            clsOut.p_CestaVystup = sPathOut;
            // Size in whole kilobytes by integer division of the character count, e.g. 3500
            // characters show as 3 kB.
            m_Cas(clsOut, "zapis vystupneho XML (" + (sXmlOut == null ? 0 : sXmlOut.Length / 1024) + " kB)", sw);

            // -------------------------------------------------------------- 5
            // Ulozenie do @CALLAZA_FXMLIO a prilohy.
            // Pri vlastnom generovani sa riadok zapisuje vzdy, lebo scenar z neho berie meno suboru.
            bool lGenerovanie = !string.IsNullOrEmpty(sVygenerovane);
            // lGenerovanie is also true when an existing file was reused, since m_VygenerujXml
            // returns its path too; clsIo stays null when no row is written, which later skips
            // storing validation and send results.
            XmlIoRepository clsIo = null;
            // The row is written even with @CALLAZA_FXMLIO disabled when we generated the XML,
            // because the send scenario reads the file name from it.
            if (p_ZapisovatFxmlio || lGenerovanie)
            {
                // The repository is created in both cases, but the content mode follows
                // p_ObsahRezim only when FXMLIO writing is on.
                clsIo = new XmlIoRepository(_con, _sql, _platform, _sCompanyDb);
                if (p_ZapisovatFxmlio) { clsIo.p_ObsahRezim = p_ObsahRezim; }
                else
                {
                    // XML generujeme sami - riadok sa zapisuje aj tak, lebo z neho
                    // scenar vyberie meno suboru. Obsah sa neuklada.
                    clsIo.p_ObsahRezim = "N";
                    clsOut.p_Varovania.Add("Zapis do @CALLAZA_FXMLIO je vypnuty, ale XML generujeme sami - riadok sa zapisal aj tak, lebo scenar z neho berie meno suboru. Obsah XML sa neulozil.");
                }

                var clsRec = new XmlIoRecord();
                clsRec.p_Smer = "O";   // odosielane
                clsRec.p_ObjType = a_doc.p_ObjType;
                clsRec.p_DocEntry = a_doc.p_DocEntry;
                clsRec.p_DocNum = a_doc.p_DocNum;
                clsRec.p_CardCode = a_doc.p_CardCode;
                clsRec.p_Postman = a_doc.p_Postman;
                clsRec.p_Stav = "N";     // odoslanie sa vyhodnoti az po scenari
                clsRec.p_PathIn = sPathIn;
                clsRec.p_PathOut = sPathOut;
                // Obsah XML sa do @CALLAZA_FXMLIO uklada az po uspesnom odoslani.
                clsIo.p_ObsahAzPoOdoslani = true;
                clsRec.p_XmlIn = sXmlIn;
                clsRec.p_XmlOut = sXmlOut;
                clsRec.p_Sady = clsOut.p_Sady;
                clsRec.p_PocetZmien = clsOvr.p_Changes.Count;
                // Changes and warnings are frozen as text here; warnings added later in m_Send do
                // not reach the row through this record.
                clsRec.p_Zmeny = m_ZmenyText(clsOvr);
                clsRec.p_Varovania = m_VarovaniaText(clsOut);
                // Attachment count and size are read from the attachment source after m_Apply has
                // used it.
                clsRec.p_PocetPriloh = aPrilohy.p_PocetPriloh;
                clsRec.p_PrilohyKb = aPrilohy.p_VelkostKb;

                // The returned code identifies the row for every later update: partner,
                // attachments, validation, sent state, content and cleanup.
                clsOut.p_XmlIoCode = clsIo.m_Insert(clsRec);

                // A non-empty return from m_SetPartner is kept as a warning.
                string sPartner = clsIo.m_SetPartner(clsOut.p_XmlIoCode, a_doc.p_CardCode, a_doc.p_CardName);
                if (!string.IsNullOrEmpty(sPartner)) { clsOut.p_Varovania.Add(sPartner); }

                // Attachments are stored only when @CALLAZA_FXMLIO writing is enabled, not for
                // rows written only because of generation.
                if (p_ZapisovatFxmlio)
                {
                    string sPril = m_ZapisPrilohy(clsIo, clsOut.p_XmlIoCode, aPrilohy);
                    if (!string.IsNullOrEmpty(sPril)) { clsOut.p_Varovania.Add(sPril); }
                }
                m_Cas(clsOut, "zapis do @CALLAZA_FXMLIO", sw);
            }

            // -------------------------------------------------------------- 6
            // Zapis do ECM2/ECM3 pred validaciou.
            if (lGenerovanie && p_PredValidaciou != null)
            {
                try
                {
                    // When this runs, the FXMLIO code is already set, because generated XML always
                    // gets a row in step 5.
                    p_PredValidaciou(clsOut);
                }
                catch (Exception aEx)
                {
                    clsOut.p_Varovania.Add("Zapis do ECM2/ECM3 pred validaciou sa nepodaril: " + aEx.Message);
                }
                // The time is recorded even after a failed callback, unless the callback set
                // p_EcmNezapisane.
                if (!clsOut.p_EcmNezapisane) { m_Cas(clsOut, "zapis do ECM2/ECM3", sw); }
            }

            // Kontrola, ci meno suboru v ECM3 sedi so zapisanym vystupom.
            try
            {
                // Reads the ECM3 name again after the callback and compares it, ignoring case,
                // with the written file; a mismatch or a missing output file only adds a warning.
                string sNamv2 = m_ExportFile(a_doc);
                if (!string.IsNullOrEmpty(sNamv2))
                {
                    if (!string.Equals(sNamv2.Trim(), sFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        clsOut.p_Varovania.Add("MENA SA NEZHODUJU: scenar bude hladat '" + sNamv2.Trim() + "', my sme zapisali '" + sFileName + "'. Takto skoncil doklad 203/268 na E00006.");
                    }
                    else if (!File.Exists(Path.Combine(sPeppolDirOut, sNamv2.Trim())))
                    {
                        clsOut.p_Varovania.Add("Scenar bude hladat '" + sNamv2.Trim() + "' v adresari " + sPeppolDirOut + ", ale subor tam nie je.");
                    }
                }
            }
            catch (Exception aEx) { clsOut.p_Varovania.Add("Kontrola mena suboru sa nepodarila: " + aEx.Message); }

            // -------------------------------------------------------------- 7
            // Validacia vystupu.
            string sScenarVal = m_VyberValidator(a_doc);
            // The chosen scenario is stored even when null, so the caller can see that no
            // validation ran.
            clsOut.p_ValidatorScenar = sScenarVal;
            // Without a scenario or a client, the document goes on unvalidated.
            if (!string.IsNullOrEmpty(sScenarVal) && _kurier != null)
            {
                // Output validation runs on the written file in the output directory and, through
                // clsIo, stores its result in the FXMLIO row.
                bool lVal = m_Validuj(a_doc, sPeppolDirOut, clsIo, clsOut, sScenarVal, false, sFileName);
                m_Cas(clsOut, "validacia vystupu (" + sScenarVal + ")", sw);

                // bez platnej validacie sa neodosiela
                if (!lVal) { m_Casy(clsOut, swCelok); return clsOut; }
            }

            // len priprava
            if (p_LenPripravit) { m_Casy(clsOut, swCelok); return clsOut; }

            // -------------------------------------------------------------- 8
            // Kurier API scenar.
            if (_kurier == null) { throw new Exception("KurierApi klient nie je k dispozicii - odoslanie sa neda vykonat."); }
            // Both checks come after validation and the prepare-only return, so a prepare-only
            // call works without a client or a send scenario.
            if (string.IsNullOrEmpty(p_Scenar)) { throw new Exception("Nie je urceny scenar odoslania (p_Scenar)."); }

            // Sends through the send scenario using the output directory and file name; the
            // document number goes as text, empty for non-positive numbers.
            KurierApiResult clsSend = _kurier.m_Run(p_Scenar, _sCompanyDb, a_doc.p_DocEntry, sPeppolDirOut, sFileName, 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, a_doc.p_ObjType, m_DocNumLog(a_doc));

            clsOut.p_Kurier = clsSend;
            clsOut.p_Raw = clsSend.p_Raw;
            clsOut.p_IdDokladu = clsSend.p_IDdoklad;
            clsOut.p_StatusPostara = clsSend.p_StatusDoklad;
            clsOut.p_ErrorCode = clsSend.p_ErrorCode;
            clsOut.p_ErrorMsg = clsSend.p_ErrorMsg;
            // p_Success decides how the FXMLIO row is updated below.
            clsOut.p_Odoslane = clsSend.p_Success;
            m_Cas(clsOut, "odoslanie (" + p_Scenar + ")", sw);

            // Updated only when a row was written in step 5; on failure the row gets the error
            // code and message joined by a space.
            if (clsIo != null && !string.IsNullOrEmpty(clsOut.p_XmlIoCode))
            {
                if (clsOut.p_Odoslane)
                {
                    // On success the row is marked sent with the returned document id, then its
                    // content is stored, then older rows of the same document are cleaned up;
                    // non-empty texts from the last two become warnings.
                    clsIo.m_SetSent(clsOut.p_XmlIoCode, clsOut.p_IdDokladu);
                    // az teraz ide obsah XML do @CALLAZA_FXMLIO
                    string sOb = clsIo.m_SetObsah(clsOut.p_XmlIoCode, sXmlIn, sXmlOut, clsOvr.p_Changes.Count);
                    if (!string.IsNullOrEmpty(sOb)) { clsOut.p_Varovania.Add(sOb); }
                    // vycistenie starsich zaznamov dokladu
                    string sVy = clsIo.m_VycistiStare(clsOut.p_XmlIoCode, a_doc.p_ObjType, a_doc.p_DocEntry);
                    if (!string.IsNullOrEmpty(sVy)) { clsOut.p_Varovania.Add(sVy); }
                }
                else { clsIo.m_SetError(clsOut.p_XmlIoCode, clsOut.p_ErrorCode + " " + clsOut.p_ErrorMsg); }
                m_Cas(clsOut, "vysledok do @CALLAZA_FXMLIO", sw);
            }

            // Totals are appended last, here and on both early returns.
            m_Casy(clsOut, swCelok);
            return clsOut;
        }

        // -------------------------------------------------------------------

        private static void m_Casy(SendResult a_res, Stopwatch a_swCelok)
        {
            // Stops the total stopwatch and adds an "ostatne" entry for untimed time plus the
            // total; e.g. steps summing to 900 ms in a 1000 ms call give ostatne 100 and SPOLU
            // 1000.
            a_swCelok.Stop();
            long lUcted = 0;
            // Entries whose time does not parse are skipped; the two summary entries are added
            // after the sum, so they are never counted in it.
            foreach (string[] aP in a_res.p_Casy) { long l; if (long.TryParse(aP[1], out l)) { lUcted += l; } }
            long lCelok = a_swCelok.ElapsedMilliseconds;
            // No "ostatne" entry is written when the recorded steps already cover the total.
            if (lCelok - lUcted > 0) { a_res.p_Casy.Add(new[] { "ostatne", (lCelok - lUcted).ToString() }); }
            a_res.p_Casy.Add(new[] { "SPOLU", lCelok.ToString() });
        }

        /// <summary>Meno validacneho scenara VALIDATE_post_mod s fallbackom. Null = neoverovat.</summary>
        private string m_VyberValidator(DocumentContext a_doc)
        {
            // Order: disabled gives null; an explicit p_ScenarValidacia wins without an existence
            // check; then VALIDATE_<postman>_<mode> if it exists in the common database; then, in
            // TEST mode, VALIDATE_<fallback>_TEST.
            if (!p_Validovat) { return null; }
            if (!string.IsNullOrEmpty(p_ScenarValidacia)) { return p_ScenarValidacia; }

            string sMod = (p_Mod ?? "").Trim().ToUpperInvariant();
            string sPost = (a_doc.p_Postman ?? "").Trim();

            if (sPost.Length > 0 && sMod.Length > 0)
            {
                // E.g. postman "SFT" and mode "test" give VALIDATE_SFT_TEST, since the mode is
                // upper-cased but the postman is only trimmed.
                string sNazov = "VALIDATE_" + sPost + "_" + sMod;
                if (m_ScenarExistuje(sNazov)) { return sNazov; }
            }

            // V testovacom rezime sa skusi zalozny validator.
            if (sMod == "TEST" && !string.IsNullOrEmpty(p_ZaloznyValidator))
            {
                string sZaloha = "VALIDATE_" + p_ZaloznyValidator.Trim() + "_TEST";
                if (m_ScenarExistuje(sZaloha)) { return sZaloha; }
            }

            // null means no validation, and m_Send then continues without it.
            return null;
        }

        /// <summary>Existuje scenar v spolocnej databaze (p_CommonDb)?</summary>
        private bool m_ScenarExistuje(string a_sNazov)
        {
            // Without a common database no scenario is found, so only an explicit
            // p_ScenarValidacia can then turn validation on.
            if (string.IsNullOrEmpty(p_CommonDb) || string.IsNullOrEmpty(a_sNazov)) { return false; }

            var dic = new Dictionary<string, string>();
            // The name is embedded in SQL text, so single quotes are doubled; the database is
            // quoted per platform by m_Prefix.
            dic["CommonDB"] = m_Prefix(p_CommonDb);
            dic["Nazov"] = (a_sNazov ?? "").Replace("'", "''");

            string sSql = _sql.m_GetSelect("SelectScenarExistuje", dic);
            try
            {
                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = sSql;
                    aCmd.CommandTimeout = 15;
                    object aVal = aCmd.ExecuteScalar();
                    // Exists only when the query returns a positive count; null or an error means
                    // not found.
                    return aVal != null && aVal != DBNull.Value && Convert.ToInt32(aVal) > 0;
                }
            }
            catch { return false; }
        }


        /// <summary>
        /// Validacia dokladu. <c>true</c> = doklad mozno odoslat, <c>false</c> = doklad nepresiel.
        /// Vysledok ide do SendResult (p_Validovany, p_Platny, p_PocetChyb, p_Nalezy).
        /// Do @CALLAZA_FXMLIO sa vysledok zapisuje len pre vystupne XML.
        /// </summary>
        private bool m_Validuj(DocumentContext a_doc, string a_sOutDir, XmlIoRepository a_clsIo, SendResult a_res, string a_sScenar, bool a_bVstup, string a_sMenoSuboru)
        {
            #region Scenar validacie

            // Runs the validation scenario the same way as the send, against a_sOutDir and the
            // given file name, then reads IsValid, DocHash and the parallel lists of issue
            // severities and messages.
            KurierApiResult clsRun = _kurier.m_Run(a_sScenar, _sCompanyDb, a_doc.p_DocEntry, a_sOutDir, a_sMenoSuboru ?? "", 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, a_doc.p_ObjType, m_DocNumLog(a_doc));

            string sValid = clsRun.m_GetString("IsValid");
            string sHash = clsRun.m_GetString("DocHash");
            IList<string> vZav = clsRun.m_GetList("IssueSeverity");
            IList<string> vTxt = clsRun.m_GetList("IssueMessage");

            // Prazdny vysledok - validator nic neoveril.
            if (string.IsNullOrEmpty(sValid) && vTxt.Count == 0)
            {
                // Neither IsValid nor any message means the validator checked nothing; ErrorCode
                // and ErrorMsg from the response are quoted in the warning when present.
                string sErrCode = clsRun.m_GetString("ErrorCode");
                string sErrMsg = clsRun.m_GetString("ErrorMsg");
                string sKde = "";
                if (!string.IsNullOrEmpty(sErrCode) || !string.IsNullOrEmpty(sErrMsg))
                {
                    sKde = " Epostar vratil: " +
                           (string.IsNullOrEmpty(sErrCode) ? "" : sErrCode + " ") +
                           (sErrMsg ?? "").Trim() + ".";
                }
                a_res.p_Varovania.Add("Validator nevratil ani IsValid, ani ziadny nalez - scenar " + a_sScenar + " nic neoveril." + sKde + " Cele HTTP volanie aj s odpovedou je v logu KurierApiDll. " + (a_bVstup ? "Vstupne XML sa neoverilo." : "Doklad odchadza NEVALIDOVANY."));
                // Returning true here lets the document go out unvalidated.
                return true;
            }

            int iChyby = 0;
            int iVarovania = 0;
            var clsText = new StringBuilder();
            // prazdne nalezy na konci sa nepocitaju
            int iPocet = vTxt.Count;
            // Trailing empty messages are dropped from the count, e.g. ["a", "", "b", "", ""]
            // gives iPocet 3; the empty one in the middle is skipped in the loop but stays in the
            // count.
            while (iPocet > 0 && string.IsNullOrEmpty(vTxt[iPocet - 1])) { iPocet--; }

            for (int i = 0; i < iPocet; i++)
            {
                if (string.IsNullOrEmpty(vTxt[i])) { continue; }
                // Severities pair with messages by index; a missing severity becomes empty and is
                // shown as "?".
                string sZav = (i < vZav.Count) ? (vZav[i] ?? "") : "";

                // Matched by substring, ignoring case: anything containing error or fatal is an
                // error, anything containing warn is a warning, and others are only listed.
                if (sZav.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    sZav.IndexOf("fatal", StringComparison.OrdinalIgnoreCase) >= 0) { iChyby++; }
                else if (sZav.IndexOf("warn", StringComparison.OrdinalIgnoreCase) >= 0) { iVarovania++; }

                string sRiadok = "[" + (sZav.Length == 0 ? "?" : sZav) + "] " + vTxt[i];
                clsText.AppendLine(sRiadok);

                if (a_bVstup) { a_res.p_VstupNalezy.Add(sRiadok); }
                else { a_res.p_Nalezy.Add(sRiadok); }
            }

            // Valid needs zero errors and IsValid of "true" in any case or exactly "1"; e.g.
            // IsValid "false" with only warnings is invalid and triggers the warning below.
            bool lPlatny = iChyby == 0 &&
                           (string.Equals(sValid, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(sValid, "1", StringComparison.Ordinal));
            if (!lPlatny && iChyby == 0)
            {
                a_res.p_Varovania.Add((a_bVstup ? "Vstupne XML" : "Vystupne XML") + " oznacene za neplatne, ale validator nedal ziadnu chybu.   IsValid = '" + sValid + "',   nalezov " + iPocet + " z " + vTxt.Count + " (zavaznosti " + vZav.Count + "),   scenar " + a_sScenar);
            }

            // Vstupne XML odoslanie neblokuje.
            if (a_bVstup)
            {
                // Input results go to the separate Vstup fields and never block sending, whatever
                // the outcome.
                a_res.p_VstupValidovany = true;
                a_res.p_VstupPlatny = lPlatny;
                a_res.p_VstupPocetChyb = iChyby;
                a_res.p_VstupPocetVarovani = iVarovania;
                return true;
            }

            #endregion



            a_res.p_PocetChyb = iChyby;
            a_res.p_PocetVarovani = iVarovania;
            a_res.p_Validovany = true;
            a_res.p_Platny = lPlatny;

            // Outcome, hash and issue text go to the FXMLIO row when one exists; without issues, a
            // short fixed text is stored instead.
            if (a_clsIo != null && !string.IsNullOrEmpty(a_res.p_XmlIoCode))
            {
                a_clsIo.m_SetValidation(a_res.p_XmlIoCode, lPlatny ? "Y" : "N", sHash, clsText.Length > 0 ? clsText.ToString() : (lPlatny ? "Doklad je platny" : "Doklad nepresiel"));
            }

            if (!lPlatny)
            {
                // Error code VALIDACIA and a message carrying the issues on one line mark the
                // result; m_Send then returns without sending.
                a_res.p_ErrorCode = "VALIDACIA";
                a_res.p_ErrorMsg = "Doklad nepresiel validaciou - chyb " + iChyby + ". Neodoslane." + (clsText.Length > 0 ? " " + clsText.ToString().Replace(Environment.NewLine, " ") : "");
                a_res.p_Varovania.Add(a_res.p_ErrorMsg);
            }

            return lPlatny;
        }

        #region Metoda ECM3

        /// <summary>
        /// Zdroj vygenerovaneho XML z ECM3:
        /// meno suboru, format, protokol, stav a pocet generovani. Len informativne.
        /// </summary>
        private ZdrojXml m_ZdrojXml(DocumentContext a_doc)
        {
            var clsZ = new ZdrojXml();

            string sSpecie = _sql.m_GetSelect("SelectZdrojXml", m_DicDokladu(a_doc));
            using (IDbCommand aCmd = _con.CreateCommand())
            {
                aCmd.CommandText = sSpecie;
                aCmd.CommandTimeout = 30;
                using (IDataReader aRd = aCmd.ExecuteReader())
                {
                    // No row gives null, and so does a row without an export file name further
                    // down.
                    if (!aRd.Read()) { return null; }
                    clsZ.p_Subor = m_Txt(aRd, "ExportFile");
                    clsZ.p_LogNum = m_Cislo(aRd, "LogNum");
                    clsZ.p_AbsEntry = m_Cislo(aRd, "AbsEntry");
                    clsZ.p_Format = m_Txt(aRd, "ExportFmt");
                    clsZ.p_FormatNazov = m_Txt(aRd, "FormatNazov");
                    clsZ.p_FormatVerzia = m_Txt(aRd, "FormatVerzia");
                    clsZ.p_Protokol = m_Txt(aRd, "Protokol");
                    clsZ.p_ProtokolKod = m_Txt(aRd, "ProtokolKod");
                    clsZ.p_ActType = m_Txt(aRd, "ActType");
                    clsZ.p_ActStatus = m_Txt(aRd, "ActStatus");
                    clsZ.p_EDocNum = m_Txt(aRd, "EDocNum");

                    // LogOpTS je cele cislo HHmmss, takze 09:03:05 je 90305.
                    try
                    {
                        // LogOpTS holds the time as an HHmmss integer, e.g. 143005 adds 14 hours,
                        // 30 minutes and 5 seconds to the date; any error leaves p_Datum unset.
                        int i = aRd.GetOrdinal("LogOpDate");
                        if (!aRd.IsDBNull(i))
                        {
                            DateTime dD = Convert.ToDateTime(aRd.GetValue(i), CultureInfo.InvariantCulture);
                            int iCas = m_Cislo(aRd, "LogOpTS");
                            clsZ.p_Datum = dD.Date.AddHours(iCas / 10000).AddMinutes((iCas / 100) % 100).AddSeconds(iCas % 100);
                        }
                    }
                    catch { }
                }
            }

            if (string.IsNullOrEmpty(clsZ.p_Subor)) { return null; } // nic nie je vygenerovane

            // pocet generovani
            try
            {
                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = _sql.m_GetSelect("SelectPocetGenerovani", m_DicDokladu(a_doc));
                    aCmd.CommandTimeout = 30;
                    // The generation count is optional; a failing query leaves its default value.
                    clsZ.p_PocetGenerovani = Convert.ToInt32(aCmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
            catch { }

            return clsZ;
        }
        
        private static string m_DocNumLog(DocumentContext a_doc)
        {
            // A null document or a zero or negative number gives empty text.
            if (a_doc == null || a_doc.p_DocNum <= 0) { return ""; }
            return a_doc.p_DocNum.ToString(CultureInfo.InvariantCulture);
        }

        private string m_Prefix(string a_sDb)
        {
            if (string.IsNullOrEmpty(a_sDb)) { return ""; }
            // Hana gets a double-quoted schema followed by a dot, other platforms a bracketed
            // database followed by .dbo.; an empty name gives an empty prefix.
            return (_platform == DbPlatform.Hana) ? "\"" + a_sDb + "\"." : "[" + a_sDb + "].dbo.";
        }

        /// <summary>Rezim kumulacie (U_CALLAZA_FKUMUL) - z parametra, od obchodneho partnera alebo z dokladu.</summary>
        private string m_RezimKumulacie(DocumentContext a_doc)
        {
            // Trimmed and upper-cased; e.g. parameter "o" with partner value "D" returns whatever
            // the document holds.
            string sRezim = (p_Kumulacia ?? "").Trim().ToUpperInvariant();
            if (sRezim == "D") { return m_KumulaciaDoklad(a_doc); }
            if (sRezim != "O") { return sRezim; }

            // od partnera; ked partner urci D, rozhodne doklad
            string sOp = m_KumulaciaOp(a_doc);
            if (sOp != "D") { return sOp; }
            return m_KumulaciaDoklad(a_doc);
        }

        private string m_KumulaciaOp(DocumentContext a_doc)
        {
            // No card code means no lookup; that case, a missing row and a query error all give an
            // empty mode.
            string sCarta = (a_doc == null) ? "" : (a_doc.p_CardCode ?? "").Trim();
            if (sCarta.Length == 0) { return ""; }

            try
            {
                var dic = new Dictionary<string, string>();
                dic["FirmaDB"] = m_Prefix(_sCompanyDb);
                dic["CardCode"] = sCarta.Replace("'", "''");

                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = _sql.m_GetSelect("SelectKumulaciaOp", dic);
                    aCmd.CommandTimeout = 15;
                    using (IDataReader aRd = aCmd.ExecuteReader())
                    {
                        if (!aRd.Read()) { return ""; }
                        return m_Txt(aRd, "U_CALLAZA_FKUMUL").ToUpperInvariant();
                    }
                }
            }
            catch { return ""; }
        }

        private string m_KumulaciaDoklad(DocumentContext a_doc)
        {
            // Only a positive DocEntry with a known document table is looked up; otherwise, and on
            // error, the mode is empty.
            if (a_doc == null || a_doc.p_DocEntry <= 0) { return ""; }
            string sTab = a_doc.m_DocTable();
            if (string.IsNullOrEmpty(sTab)) { return ""; }

            try
            {
                var dic = new Dictionary<string, string>();
                // The table name is qualified per platform and company by
                // SqlSourceProvider.m_Objekt.
                dic["DocTable"] = SqlSourceProvider.m_Objekt(_platform, _sCompanyDb, sTab);
                dic["DocEntry"] = a_doc.p_DocEntry.ToString(CultureInfo.InvariantCulture);

                using (IDbCommand aCmd = _con.CreateCommand())
                {
                    aCmd.CommandText = _sql.m_GetSelect("SelectKumulaciaDoklad", dic);
                    aCmd.CommandTimeout = 15;
                    using (IDataReader aRd = aCmd.ExecuteReader())
                    {
                        if (!aRd.Read()) { return ""; }
                        return m_Txt(aRd, "U_CALLAZA_FKUMUL").ToUpperInvariant();
                    }
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Placeholders shared by the ECM3 queries; ObjType has its quotes doubled because it is
        /// placed into SQL text.
        /// </summary>
        private Dictionary<string, string> m_DicDokladu(DocumentContext a_doc)
        {
            return new Dictionary<string, string>
            {
                ["FirmaDB"] = m_Prefix(_sCompanyDb),
                ["ObjType"] = (a_doc.p_ObjType ?? "").Replace("'", "''"),
                ["DocEntry"] = a_doc.p_DocEntry.ToString(CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// A missing column, a null or a conversion error gives an empty string; other values are
        /// trimmed.
        /// </summary>
        private static string m_Txt(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch { return ""; }
        }

        /// <summary>
        /// A missing column, a null or a conversion error gives 0.
        /// </summary>
        private static int m_Cislo(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? 0 : Convert.ToInt32(a_rd.GetValue(i), CultureInfo.InvariantCulture);
            }
            catch { return 0; }
        }

        /// <summary>Meno exportovaneho XML zapisane v ECM3.</summary>
        private string m_ExportFile(DocumentContext a_doc)
        {
            // Unlike the other ECM3 helpers, errors are not caught here; m_VygenerujXml and the
            // name check wrap the call, while m_Send's fallback name lookup lets errors propagate.
            string sSql = _sql.m_GetSelect("SelectExportFile", m_DicDokladu(a_doc));
            using (IDbCommand aCmd = _con.CreateCommand())
            {
                aCmd.CommandText = sSql;
                aCmd.CommandTimeout = 30;
                object aVal = aCmd.ExecuteScalar();
                // null or DBNull gives null; an empty string stays empty, and callers treat it
                // like null.
                return (aVal == null || aVal == DBNull.Value) ? null : Convert.ToString(aVal).Trim();
            }
        }

        #endregion

        /// <summary>
        /// Meno korenoveho elementu XML (Invoice / CreditNote); ked sa neda zistit, "Invoice".
        /// </summary>
        private static string m_KorenXml(string a_sXml)
        {
            // Returns the qualified name of the first element, so a prefixed root comes back with
            // its prefix; empty input or a parse error gives "Invoice".
            if (string.IsNullOrEmpty(a_sXml)) { return "Invoice"; }
            try
            {
                using (var aRd = new StringReader(a_sXml))
                using (var aXml = System.Xml.XmlReader.Create(aRd))
                {
                    while (aXml.Read())
                    {
                        if (aXml.NodeType == System.Xml.XmlNodeType.Element) { return aXml.Name; }
                    }
                }
            }
            catch { }
            return "Invoice";
        }

        private static string m_ZmenyText(OverrideResult a_ovr)
        {
            // No changes give null rather than an empty string.
            if (a_ovr.p_Changes.Count == 0) { return null; }
            var sb = new StringBuilder();
            foreach (OverrideChange aCh in a_ovr.p_Changes)
            {
                // One line per change: target, old value or (prazdne), new value or (zmazane) for
                // null, rule name, and [vytvoreny] for created elements.
                sb.AppendLine(aCh.p_Target + "  |  " +
                              (string.IsNullOrEmpty(aCh.p_Before) ? "(prazdne)" : aCh.p_Before) + "  ->  " +
                              (aCh.p_After == null ? "(zmazane)" : aCh.p_After) + "  |  " +
                              aCh.p_Rule + (aCh.p_Created ? "  [vytvoreny]" : ""));
            }
            return sb.ToString();
        }

        private static string m_VarovaniaText(SendResult a_res)
        {
            // No warnings give null; otherwise one warning per line in the order they were added.
            if (a_res.p_Varovania.Count == 0) { return null; }
            var sb = new StringBuilder();
            foreach (string sW in a_res.p_Varovania) { sb.AppendLine(sW); }
            return sb.ToString();
        }

    }
}
