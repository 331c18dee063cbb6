using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using CRUFL_CS_PayBySquare;
using QRCoder;
using SharpCompress.Compressors;
using SharpCompress.Compressors.LZMA;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
  /// <summary>
  /// PAY by square QR pre platbu faktúry.
  ///
  /// Postup:
  ///   1) Vyčistenie textu každého poľa (bez TAB/CR/LF, bez diakritiky, len ASCII).
  ///   2) Zostavenie payload-u s poľami oddelenými tabulátorom.
  ///   3) Pred payload sa pridá CRC32 (s obráteným poradím bajtov).
  ///   4) LZMA komprimácia (dictionary size = 2^17 = 131072).
  ///   5) Hlavička + uint16 dĺžka pred kompresiou + komprimované dáta, zakódované do Base32.
  ///   6) QR matica z QRCoder, vykreslená ako inline SVG.
  /// </summary>
  public static class PayBySquare
  {
    /// <summary>Hlavička payload-u (2 bajty).</summary>
    private static readonly byte[] c_abHlavicka = new byte[] { 0x00, 0x00 };

    /// <summary>LZMA dictionary size pri kódovaní.</summary>
    private const int c_iSlovnik = 131072;

    /// <summary>Z načítaného UBL dokumentu vyrobí SVG QR (alebo "" ak QR nedáva zmysel).</summary>
    public static string m_SvgZXml(XmlNode a_ubl, XmlNamespaceManager a_nsm, int a_iVelkost)
    {
      string sText = m_ZoXml(a_ubl, a_nsm);
      // An empty payment text yields an empty string instead of an image, so the caller can leave
      // the code out.
      if (sText.Length == 0) return "";
      return m_Svg(sText, a_iVelkost);
    }

    /// <summary>
    /// Vyrobí PAY by square reťazec (LZMA komprimovaný, Base32) z načítaného UBL dokumentu.
    /// Ak chýbajú potrebné údaje, vráti prázdny reťazec.
    /// </summary>
    public static string m_ZoXml(XmlNode a_ubl, XmlNamespaceManager a_nsm)
    {
      if (a_ubl == null) return "";
      // Opravný doklad (Credit Note) sa neuhrádza, QR preto negenerujeme.
      if (string.Equals(a_ubl.LocalName, "CreditNote", StringComparison.OrdinalIgnoreCase)) return "";
      string sIban = m_H(a_ubl, a_nsm, "cac:PaymentMeans/cac:PayeeFinancialAccount/cbc:ID");
      if (sIban.Length == 0) return ""; // žiadny účet = QR by bol zbytočný.
      string sSuma = m_H(a_ubl, a_nsm, "cac:LegalMonetaryTotal/cbc:PayableAmount");
      if (m_JeNulova(sSuma)) return ""; // nulovú alebo zápornú sumu nemá zmysel posielať.

      string sBic = m_H(a_ubl, a_nsm, "cac:PaymentMeans/cac:PayeeFinancialAccount/cac:FinancialInstitutionBranch/cbc:ID");
      // The document-level due date wins, and the payment-means date is used only when it is
      // missing or empty.
      string sDatum = m_Prve(m_H(a_ubl, a_nsm, "cbc:DueDate"), m_H(a_ubl, a_nsm, "cac:PaymentMeans/cbc:PaymentDueDate"));
      string sId = m_H(a_ubl, a_nsm, "cbc:ID");
      return m_Text(
        sId,
        sSuma,
        m_H(a_ubl, a_nsm, "cbc:DocumentCurrencyCode"),
        sDatum,
        m_H(a_ubl, a_nsm, "cac:PaymentMeans/cbc:PaymentID"),
        "",
        "",
        "Faktura " + sId,
        sIban,
        sBic,
        m_H(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"),
        m_H(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:StreetName"),
        m_H(a_ubl, a_nsm, "cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:CityName"));
    }

    /// <summary>Zostaví payload s poľami oddelenými tabulátorom a zakóduje ho.</summary>
    public static string m_Text(
      string a_sId,
      string a_sSuma,
      string a_sMena,
      string a_sDatum,
      string a_sVs,
      string a_sKs,
      string a_sSs,
      string a_sPoznamka,
      string a_sIban,
      string a_sBic,
      string a_sPrijemca,
      string a_sAdresa1,
      string a_sAdresa2)
    {
      StringBuilder sb = new StringBuilder();
      // Fields sit at fixed positions with a tab between each and none after the last. Literal and
      // empty fields hold places too, so removing or reordering any Append shifts every later
      // field.
      sb.Append("PAYMENT ").Append(m_Ciste(a_sId)).Append('\t');
      sb.Append("1").Append('\t');
      sb.Append("1").Append('\t');
      sb.Append(m_Suma(a_sSuma)).Append('\t');
      sb.Append(m_Ciste(a_sMena)).Append('\t');
      sb.Append(m_DatumQr(a_sDatum)).Append('\t');
      sb.Append(m_Ciste(a_sVs)).Append('\t');
      sb.Append(m_Ciste(a_sKs)).Append('\t');
      sb.Append(m_Ciste(a_sSs)).Append('\t');
      sb.Append("").Append('\t');
      sb.Append(m_Ciste(a_sPoznamka)).Append('\t');
      sb.Append("1").Append('\t');
      sb.Append(m_Ciste(a_sIban)).Append('\t');
      sb.Append(m_Ciste(a_sBic)).Append('\t');
      sb.Append("0").Append('\t');
      sb.Append("0").Append('\t');
      sb.Append(m_Ciste(a_sPrijemca)).Append('\t');
      sb.Append(m_Ciste(a_sAdresa1)).Append('\t');
      sb.Append(m_Ciste(a_sAdresa2));
      // ASCII loses nothing here because every value passes through m_Ciste, which leaves only
      // characters 32..126.
      return m_Zakoduj(Encoding.ASCII.GetBytes(sb.ToString()));
    }

    /// <summary>
    /// Pred payload pridá CRC32 s obráteným poradím bajtov, skomprimuje ho LZMA,
    /// pridá hlavičku a dĺžku a vráti Base32 reťazec.
    /// </summary>
    private static string m_Zakoduj(byte[] a_abPayload)
    {
      Crc32 crc = new Crc32();
      // The checksum covers only the text, and is placed in front of it before compression.
      byte[] abCrc = crc.ComputeHash(a_abPayload);
      Array.Reverse(abCrc); // obrátené poradie bajtov

      byte[] abPayload = new byte[abCrc.Length + a_abPayload.Length];
      Array.Copy(abCrc, 0, abPayload, 0, abCrc.Length);
      Array.Copy(a_abPayload, 0, abPayload, abCrc.Length, a_abPayload.Length);

      byte[] abKomprimovane = m_Komprimuj(abPayload);

      // Výstup = hlavička + uint16 dĺžka pred kompresiou + komprimované dáta
      byte[] abDlzkaLE = BitConverter.GetBytes((ushort)abPayload.Length);

      byte[] abVystup = new byte[c_abHlavicka.Length + abDlzkaLE.Length + abKomprimovane.Length];
      Array.Copy(c_abHlavicka, abVystup, c_abHlavicka.Length);
      Array.Copy(abDlzkaLE, 0, abVystup, c_abHlavicka.Length, abDlzkaLE.Length);
      Array.Copy(abKomprimovane, 0, abVystup, c_abHlavicka.Length + abDlzkaLE.Length, abKomprimovane.Length);

      return Base32.ToBase32String(abVystup);
    }

    private static byte[] m_Komprimuj(byte[] a_ab)
    {
      using (MemoryStream ms = new MemoryStream())
      {
        // Written without an end marker, so a reader depends on the uncompressed length stored
        // ahead of the compressed data.
        using (LzmaStream lz = new LzmaStream(new LzmaEncoderProperties(false, c_iSlovnik), false, ms))
        {
          lz.Write(a_ab, 0, a_ab.Length);
        }
        // Read only after the LZMA stream is disposed, which flushes the encoder's remaining
        // output; ToArray still works once the MemoryStream is closed.
        return ms.ToArray();
      }
    }

    /// <summary>
    /// Vyčistí text poľa: TAB/CR/LF nahradí medzerou, odstráni diakritiku
    /// a každý znak mimo ASCII 32..126 nahradí medzerou.
    /// </summary>
    private static string m_Ciste(string a_s)
    {
      if (string.IsNullOrEmpty(a_s)) return "";
      // Tabs must go because the tab is the field separator; one inside a value would push every
      // later field out of place.
      string sDekompozovane = a_s
        .Replace('\t', ' ')
        .Replace('\r', ' ')
        .Replace('\n', ' ')
        .Trim()
        .Normalize(NormalizationForm.FormD);
      StringBuilder sb = new StringBuilder(sDekompozovane.Length);
      // Decomposition splits letters into base plus mark, so dropping marks turns "Šťastná" into
      // "Stastna". Characters with no ASCII base, such as "ß", later become spaces.
      foreach (char c in sDekompozovane)
      {
        if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue; // vynecháme kombinačnú diakritiku
        sb.Append(c);
      }
      string sKomp = sb.ToString().Normalize(NormalizationForm.FormC); // späť do NFC
      // Každý znak mimo ASCII 32..126 nahradíme medzerou.
      StringBuilder sbFiltrovane = new StringBuilder(sKomp.Length);
      foreach (char c in sKomp)
        sbFiltrovane.Append((c >= ' ' && c <= '~') ? c : ' ');
      return sbFiltrovane.ToString();
    }

    /// <summary>Suma s desatinnou bodkou, max. 2 desatinné miesta, bez medzier; neparsovateľná sa vráti len vyčistená.</summary>
    private static string m_Suma(string a_s)
    {
      // Spaces are removed and a comma is read as the decimal point, e.g. "1 234,50" gives
      // "1234.5".
      string sCisto = m_Ciste(a_s).Replace(" ", "").Replace(',', '.');
      if (!decimal.TryParse(sCisto, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal dVysledok)) return sCisto;
      return dVysledok.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>Dátum vo formáte yyyyMMdd; "" ak sa nedá rozpoznať.</summary>
    private static string m_DatumQr(string a_s)
    {
      string sCisto = m_Ciste(a_s);
      if (sCisto.Length == 0) return "";
      DateTime dt;
      // Tried in order: ISO date, compact date, then any invariant-culture form. Text matching
      // none leaves the field empty rather than failing.
      if (DateTime.TryParseExact(sCisto, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ||
          DateTime.TryParseExact(sCisto, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ||
          DateTime.TryParse(sCisto, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
        return dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
      return "";
    }

    /// <summary>True ak suma nie je číslo alebo je nulová či záporná.</summary>
    private static bool m_JeNulova(string a_s)
    {
      // Unparseable text counts as zero, so an amount that cannot be read produces no code.
      if (!decimal.TryParse((a_s ?? "").Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d)) return true;
      return d <= 0m;
    }

    private static string m_Prve(string a_s1, string a_s2)
    {
      // An empty first value falls through to the second, and a null second value becomes "".
      if (!string.IsNullOrEmpty(a_s1)) return a_s1;
      return a_s2 ?? "";
    }

    /// <summary>Bezpečná extrakcia InnerText podľa xpath cesty a vstupného XmlNamespaceManager-a; vráti "" ak uzol neexistuje.</summary>
    private static string m_H(XmlNode a_koren, XmlNamespaceManager a_nsm, string a_sCesta)
    {
      if (a_koren == null) return "";
      // The path is relative to the given node, and the cac and cbc prefixes must already be
      // registered in a_nsm.
      XmlNode uz = a_koren.SelectSingleNode(a_sCesta, a_nsm);
      if (uz != null) return uz.InnerText.Trim();
      return "";
    }

    private const string c_sCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private const string c_sCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    /// <summary>
    /// Vyrobí inline SVG QR (ECC úroveň H); a_iVelkost je veľkosť modulu v pixeloch (predvolene 3).
    /// Súvislé tmavé moduly v riadku sa kreslia ako jeden obdĺžnik.
    /// </summary>
    public static string m_Svg(string a_sText, int a_iVelkost)
    {
      if (string.IsNullOrEmpty(a_sText)) return "";
      // A zero or negative size falls back to 3 px per module.
      int iM = a_iVelkost > 0 ? a_iVelkost : 3;
      using (QRCodeGenerator qrGen = new QRCodeGenerator())
      using (QRCodeData qrData = qrGen.CreateQrCode(a_sText, QRCodeGenerator.ECCLevel.H, forceUtf8: false, eciMode: QRCodeGenerator.EciMode.Default))
      {
        int iSirka = qrData.ModuleMatrix.Count;
        // Example: a 45-module matrix at 3 px per module gives a 135 px square.
        int iPlocha = iSirka * iM;
        StringBuilder sb = new StringBuilder();
        sb.Append("<svg class='qr' xmlns='http://www.w3.org/2000/svg' width='").Append(iPlocha).Append("' height='").Append(iPlocha)
          .Append("' viewBox='0 0 ").Append(iPlocha).Append(' ').Append(iPlocha).Append("'><rect width='").Append(iPlocha).Append("' height='").Append(iPlocha).Append("' fill='#fff'/>");
        for (int r = 0; r < iSirka; r++)
        {
          BitArray riadok = qrData.ModuleMatrix[r];
          int c = 0;
          while (c < iSirka)
          {
            if (!riadok[c]) { c++; continue; }
            int start = c;
            while (c < iSirka && riadok[c]) c++;
            sb.Append("<rect x='").Append(start * iM).Append("' y='").Append(r * iM)
              .Append("' width='").Append((c - start) * iM).Append("' height='").Append(iM).Append("' fill='#000'/>");
          }
        }
        sb.Append("</svg>");
        return sb.ToString();
      }
    }
  }
}
