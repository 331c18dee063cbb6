/*
 * Guards two editing actions, mapping and overwriting EDS-generated values, behind passwords read
 * from the data object, with a separate master key that opens everything. Unlock state lives in
 * static flags shared by the whole process, so once a password is accepted the lock stays open
 * until m_Zamkni or m_ZrusMastra clears it. m_Dovoluje drives the flow: master check, licence
 * check, current flag, stored password, then up to three prompts checked through m_Sedi.
 * m_Zasifruj, m_Hash and m_RovnakeVCase build and verify the salted format that m_JeHash
 * recognises.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
    // Zámky na mapovanie a na prepísanie hodnoty z EDS. Prázdne heslo v AUX nechá zámok otvorený.
    // Uložené heslo je soľ a SHA-256 hash v Base64 oddelené znakom '$'; heslo v čitateľnej podobe
    // sa pri prvom správnom zadaní prepíše na hash.
    internal static class Zamok
    {
        /// <summary>
        /// Salt length in bytes; 16 bytes encode to 24 Base64 characters.
        /// </summary>
        private const int c_iDlzkaSoli = 16;

        /// <summary>
        /// Separates salt from hash; the Base64 alphabet has no '$', so a well-formed stored value
        /// splits into exactly two parts.
        /// </summary>
        private const char c_cOddelovac = '$';

        /// <summary>
        /// Per-process unlock flags; m_Zamkni clears both together unless master mode is on.
        /// </summary>
        private static bool _bOdomknuteMapovanie;

        private static bool _bOdomknutyPrepis;

        /// <summary>
        /// Set only by m_OdomkniMastrom; while true, m_Zamkni leaves both flags set and m_Dovoluje
        /// skips the licence and password checks; only m_ZrusMastra clears it.
        /// </summary>
        private static bool _bMaster;

        public static bool m_JeMaster { get { return _bMaster; } }

        /// <summary>
        /// Drops master mode and relocks both locks, unlike m_Zamkni, which does nothing while
        /// master mode is on.
        /// </summary>
        public static void m_ZrusMastra()
        {
            _bMaster = false;
            _bOdomknuteMapovanie = false;
            _bOdomknutyPrepis = false;
        }

        // Po zadaní správneho kľúča z MasterKluc obíde všetky zámky aj licenciu.
        public static bool m_OdomkniMastrom(IWin32Window a_vlastnik)
        {
            // Already in master mode, so there is no second prompt.
            if (_bMaster)
            {
                return true;
            }

            // Prompts once, passing 1 as the attempt number; a null result means the dialog was
            // cancelled.
            string sKluc = DialogHeslo.m_Opytaj(a_vlastnik, Texty.m_T("Servisný prístup brileMex.") + "\r\n" + Texty.m_T("Otvorí editor naplno bez ohľadu na heslá aj licenciu."), 1);

            if (sKluc == null)
            {
                return false;
            }

            if (!MasterKluc.m_Sedi(sKluc))
            {
                MessageBox.Show(a_vlastnik, Texty.m_T("Kľúč nesedí."), "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            // Master mode also sets both lock flags, so m_JeOdomknute reports them as unlocked.
            _bMaster = true;
            _bOdomknuteMapovanie = true;
            _bOdomknutyPrepis = true;
            return true;
        }

        public static string m_Zasifruj(string a_sHeslo)
        {
            // Empty input yields an empty stored value, which m_Sedi and m_Dovoluje treat as no
            // password.
            if (string.IsNullOrEmpty(a_sHeslo))
            {
                return "";
            }

            // A fresh random salt is drawn on each call, so the same password gives a different
            // stored value each time.
            byte[] abSol = new byte[c_iDlzkaSoli];

            using (RNGCryptoServiceProvider vGenerator = new RNGCryptoServiceProvider())
            {
                vGenerator.GetBytes(abSol);
            }

            // The output is salt$hash: 16 salt bytes as 24 Base64 characters and 32 SHA-256 bytes
            // as 44, so 69 characters in total.
            return Convert.ToBase64String(abSol) + c_cOddelovac + Convert.ToBase64String(m_Hash(abSol, a_sHeslo));
        }

        // Odhadne, či hodnota v AUX je uložený hash z m_Zasifruj alebo heslo v čitateľnej podobe.
        // Robíme to štruktúrne (dve časti v Base64).
        public static bool m_JeHash(string a_sUlozene)
        {
            if (string.IsNullOrEmpty(a_sUlozene))
            {
                return false;
            }

            string[] asCasti = a_sUlozene.Split(c_cOddelovac);

            // Exactly one separator is required; a value with no '$' or with several is taken as
            // plain text.
            if (asCasti.Length != 2)
            {
                return false;
            }

            // Both parts must decode as Base64; a decoding error marks the value as plain text.
            try
            {
                Convert.FromBase64String(asCasti[0]);
                Convert.FromBase64String(asCasti[1]);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Prázdne heslo v AUX zámok nedrží. Čitateľné heslo sa porovnáva priamo, hash cez soľ.
        public static bool m_Sedi(string a_sUlozene, string a_sHeslo)
        {
            // m_Dovoluje rejects an empty stored value before calling here, so this branch is not
            // reached from it.
            if (string.IsNullOrEmpty(a_sUlozene))
            {
                return true;
            }

            if (!m_JeHash(a_sUlozene))
            {
                // A plain-text stored password is compared exactly and case-sensitively; null
                // input counts as empty.
                return string.Equals(a_sUlozene, a_sHeslo ?? "", StringComparison.Ordinal);
            }

            try
            {
                // The split is repeated because m_JeHash returns only a bool; this length check
                // mirrors its rule.
                string[] asCasti = a_sUlozene.Split(c_cOddelovac);

                if (asCasti.Length != 2)
                {
                    return false;
                }

                byte[] abSol = Convert.FromBase64String(asCasti[0]);
                byte[] abSpravnyHash = Convert.FromBase64String(asCasti[1]);
                // Rehashes the attempt with the stored salt; the right password reproduces the
                // same 32 bytes.
                byte[] abDnesnyHash = m_Hash(abSol, a_sHeslo ?? "");
                return m_RovnakeVCase(abSpravnyHash, abDnesnyHash);
            }
            catch
            {
                return false;
            }
        }

        public static bool m_JeOdomknute(DruhZamku a_druh)
        {
            // Any kind other than Mapovanie reads the overwrite flag.
            if (a_druh == DruhZamku.Mapovanie)
            {
                return _bOdomknuteMapovanie;
            }

            return _bOdomknutyPrepis;
        }

        public static void m_Odomkni(DruhZamku a_druh)
        {
            if (a_druh == DruhZamku.Mapovanie)
            {
                _bOdomknuteMapovanie = true;
            }
            else
            {
                _bOdomknutyPrepis = true;
            }
        }

        public static void m_Zamkni()
        {
            // Master mode keeps both locks open until m_ZrusMastra is called.
            if (_bMaster)
            {
                return;
            }

            _bOdomknuteMapovanie = false;
            _bOdomknutyPrepis = false;
        }

        // Bez platnej licencie je zmena zakázaná. Ak heslo zámku nie je nastavené, zmena je zakázaná;
        // inak sa na heslo pýta najviac trikrát.
        public static bool m_Dovoluje(Data a_data, DruhZamku a_druh, IWin32Window a_vlastnik)
        {
            // Order matters: master mode bypasses the licence, and the licence check comes before
            // the unlock flag, so without a valid licence changes stay blocked even after a lock
            // was opened.
            if (_bMaster)
            {
                return true;
            }

            if (!Licencia.m_SmieMenit())
            {
                MessageBox.Show(a_vlastnik, Texty.m_T("Editor beží len na pozeranie — nie je platná licencia.") + (string.IsNullOrEmpty(Licencia.p_Popis) ? "" : "\r\n\r\n" + Licencia.p_Popis), "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // A lock opened earlier in this process skips the prompt.
            if (m_JeOdomknute(a_druh))
            {
                return true;
            }

            // Without a data object there is no stored password, so the request falls into the
            // refusal below.
            string sUlozene = a_data == null ? "" : a_data.m_HesloZamku(a_druh);

            if (string.IsNullOrEmpty(sUlozene))
            {
                // The message names the AUX field to fill in for this lock kind.
                string sKlic = a_druh == DruhZamku.Mapovanie ? "U_CALLAZA_HESMAP" : "U_CALLAZA_HESEDS";
                MessageBox.Show(a_vlastnik, Texty.m_T(a_druh == DruhZamku.Mapovanie ? "Mapovanie a dopĺňanie polí je zakázané." : "Prepísanie hodnoty, ktorú vygeneroval EDS, je zakázané.") + "\r\n\r\n" + Texty.m_T("Heslo zámku nie je nastavené. Doplňte ho do @CALLAZA_FNAS.{0}.", sKlic), "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            string sOtazka = Texty.m_T(a_druh == DruhZamku.Mapovanie ? "Mapovanie a dopĺňanie polí je zamknuté." : "Prepísanie hodnoty, ktorú vygeneroval EDS, je zamknuté.");

            // Attempts run from 1 to 3, and the dialog receives the attempt number; cancelling at
            // any attempt returns false at once, without the failure message.
            for (int iPokus = 1 ; iPokus <= 3 ; iPokus++)
            {
                string sVstup = DialogHeslo.m_Opytaj(a_vlastnik, sOtazka, iPokus);

                if (sVstup == null)
                {
                    return false;
                }

                if (m_Sedi(sUlozene, sVstup))
                {
                    // Heslo v AUX bez šifry sa pri prvom správnom zadaní prepíše na hash.
                    if (!m_JeHash(sUlozene) && a_data != null)
                    {
                        // A failed save is ignored: the correct password still unlocks, and the
                        // plain text stays stored until a later correct entry.
                        try
                        {
                            a_data.m_UlozHesloZamku(a_druh, m_Zasifruj(sVstup));
                        }
                        catch
                        {
                        }
                    }

                    m_Odomkni(a_druh);
                    return true;
                }
            }

            MessageBox.Show(a_vlastnik, Texty.m_T("Heslo nesedí ani na tretí pokus."), "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        private static byte[] m_Hash(byte[] a_abSol, string a_sHeslo)
        {
            // The hash input is the salt bytes followed by the UTF-8 password bytes, for example
            // 16 + 5 = 21 bytes for a five-character ASCII password.
            byte[] abHeslo = Encoding.UTF8.GetBytes(a_sHeslo ?? "");
            byte[] abVstup = new byte[a_abSol.Length + abHeslo.Length];

            Buffer.BlockCopy(a_abSol, 0, abVstup, 0, a_abSol.Length);
            Buffer.BlockCopy(abHeslo, 0, abVstup, a_abSol.Length, abHeslo.Length);

            using (SHA256 vSHA = SHA256.Create())
            {
                return vSHA.ComputeHash(abVstup);
            }
        }

        /// <summary>
        /// Compares every byte without stopping at the first mismatch, so the running time depends
        /// only on the length.
        /// </summary>
        private static bool m_RovnakeVCase(byte[] a_ab1, byte[] a_ab2)
        {
            if (a_ab1 == null || a_ab2 == null)
            {
                return false;
            }

            if (a_ab1.Length != a_ab2.Length)
            {
                return false;
            }

            int iRozdiel = 0;

            for (int i = 0 ; i < a_ab1.Length ; i++)
            {
                // Any differing bit sets a bit in iRozdiel, which stays zero only when all bytes
                // match.
                iRozdiel |= a_ab1[i] ^ a_ab2[i];
            }

            return iRozdiel == 0;
        }
    }
}
