using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// Oprávnenia prihláseného užívateľa SAP na časti segmentu eFAKTURA (prehľad komunikácie,
    /// príjem pošty, kontroly). Kľúče sú užívateľom definované oprávnenia SAP s predponou
    /// CALLAZA_EF_ (USR3 k užívateľovi z OUSR).
    ///
    /// Oprávnenie, ktoré v SAP nikto nemá pridelené, sa nekontroluje; superužívateľ smie všetko.
    /// Ak sa oprávnenia nedajú prečítať, nie sú zapnuté a nič sa neobmedzuje.
    /// </summary>
    public class Opravnenia
    {
        public const string c_sPredpona = "CALLAZA_EF_";
        private const string c_sPredponaKontroly = c_sPredpona + "Kontrola";

        /// <summary>Pridelenie užívateľa: kľúč -> F (plné), R (len čítanie), N (žiadne).</summary>
        private readonly Dictionary<string, string> _dicUzivatel = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Kľúče, ktoré má v SAP pridelené aspoň jeden užívateľ.</summary>
        private readonly HashSet<string> _hsSpravovane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly bool _bSuper;
        private readonly string _sUzivatel;

        /// <summary>
        /// Prečíta pridelenia cez prístup k firme (DI-API). Chyba čítania nechá oprávnenia vypnuté.
        /// </summary>
        public Opravnenia(IFirmaPristup a_fp, string a_sUzivatel)
        {
            _sUzivatel = (a_sUzivatel ?? "").Trim();
            p_Dovod = "";
            if (a_fp == null || _sUzivatel.Length == 0)
            {
                p_Dovod = "nie je známy užívateľ SAP";
                return;
            }
            try
            {
                foreach (IDictionary<string, string> r in a_fp.m_Riadky(
                    "SELECT T0.\"USER_CODE\", T0.\"SUPERUSER\" FROM \"OUSR\" T0"))
                {
                    if (string.Equals(m_Hodnota(r, "USER_CODE"), _sUzivatel, StringComparison.OrdinalIgnoreCase))
                        _bSuper = m_Hodnota(r, "SUPERUSER").Equals("Y", StringComparison.OrdinalIgnoreCase);
                }

                foreach (IDictionary<string, string> r in a_fp.m_Riadky(
                    "SELECT T0.\"USER_CODE\", T1.\"PermId\", T1.\"Permission\" FROM \"USR3\" T1"
                    + " INNER JOIN \"OUSR\" T0 ON T0.\"USERID\" = T1.\"UserLink\""
                    + " WHERE T1.\"PermId\" LIKE '" + c_sPredpona + "%'"))
                {
                    string sKluc = m_Hodnota(r, "PermId");
                    if (sKluc.Length == 0) continue;
                    _hsSpravovane.Add(sKluc);
                    if (string.Equals(m_Hodnota(r, "USER_CODE"), _sUzivatel, StringComparison.OrdinalIgnoreCase))
                        _dicUzivatel[sKluc] = m_Hodnota(r, "Permission").ToUpperInvariant();
                }
                p_Zapnute = _hsSpravovane.Count > 0;
                if (!p_Zapnute) p_Dovod = "v SAP nie sú pridelené oprávnenia " + c_sPredpona + "*";
            }
            catch (Exception ex)
            {
                _dicUzivatel.Clear();
                _hsSpravovane.Clear();
                _bSuper = false;
                p_Zapnute = false;
                p_Dovod = "oprávnenia sa nedajú prečítať: " + ex.Message;
            }
        }

        /// <summary>True, keď sa oprávnenia segmentu v SAP prideľujú (aspoň jedno je pridelené).</summary>
        public bool p_Zapnute { get; private set; }

        /// <summary>Prečo nie sú zapnuté (len pre diagnostiku).</summary>
        public string p_Dovod { get; private set; }

        /// <summary>
        /// Smie užívateľ danú časť? Plné aj len na čítanie oprávnenie stačí; nepridelené oprávnenie,
        /// ktoré majú iní užívatelia, znamená nie.
        /// </summary>
        public bool m_Smie(string a_sKluc)
        {
            if (!p_Zapnute || _bSuper) return true;
            string sKluc = (a_sKluc ?? "").Trim();
            if (!_hsSpravovane.Contains(sKluc)) return true;
            string sPravo;
            if (!_dicUzivatel.TryGetValue(sKluc, out sPravo)) return false;
            return sPravo == "F" || sPravo == "R";
        }

        /// <summary>Kľúč oprávnenia ku kontrole s kódom (OP, NAS, DPH, SVC, ...).</summary>
        public static string m_KlucKontroly(string a_sKontrola)
        {
            return c_sPredponaKontroly + (a_sKontrola ?? "").Trim().ToUpperInvariant();
        }

        private static string m_Hodnota(IDictionary<string, string> a_r, string a_sStlpec)
        {
            string s;
            return a_r.TryGetValue(a_sStlpec, out s) && s != null ? s.Trim() : "";
        }
    }
}
