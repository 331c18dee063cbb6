/*
 * Installs encrypt and decrypt delegates into Dodavka's static p_Zasifruj and p_Odsifruj once per
 * process, and both use one shared encryptor instance.
 */
namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Doplna sifrovanie a desifrovanie do triedy <see cref="Dodavka"/>.
    /// </summary>
    public static class SifraDodavky
    {
        private static bool _bNavesene;

        /// <summary>
        /// Doplni zasifrovanie k dodavke. Bezpecne ho zavolat kolkokrat
        /// sa da - funkcie sa nastavia iba raz.
        /// </summary>
        public static void m_Naves()
        {
            if (_bNavesene) return;
            lock (_zamok)
            {
                // The flag is checked again under the lock, so threads that passed the first test
                // together still install the delegates only once.
                if (_bNavesene) return;

                CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting sifrovac = new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting("CALLAZA_ADDON", "DF");

                Dodavka.p_Zasifruj = delegate (string s) { return sifrovac.CALLAZA_m_EncryptDataG("G", s); };
                Dodavka.p_Odsifruj = delegate (string s) { return sifrovac.CALLAZA_m_DecryptDataG("G", s); };

                // The flag is set only after both delegates are assigned.
                _bNavesene = true;
            }
        }

        private static readonly object _zamok = new object();
    }
}
