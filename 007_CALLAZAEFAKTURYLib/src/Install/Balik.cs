/*
 * Holds one parsed delivery. Balik carries the header attributes, the parse errors and one
 * BalikPostar block per courier code, and each block owns its DodavkaZaznam records.
 * DodavkaXml.m_Nacitaj fills it, and callers check p_JeDobra before using the records.
 */
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Zaznamy patriace jednemu postarovi - vsetko pod rovnakym kodom kuriera.
    /// </summary>
    public class BalikPostar
    {
        public BalikPostar()
        {
            // The list is created here and its setter is private, so p_Zaznamy is never null and
            // callers add to it rather than replace it.
            p_Zaznamy = new List<DodavkaZaznam>();
        }

        public string p_Kurier { get; set; }
        public IList<DodavkaZaznam> p_Zaznamy { get; private set; }

        public override string ToString()
        {
            return p_Kurier + " (" + p_Zaznamy.Count + " zaznamov)";
        }
    }

    /// <summary>
    /// Manifest balika a jeho obsah.
    ///
    /// Balik moze niest zaznamy viacerych postarov. Kazdy postar je samostatny blok.
    /// </summary>
    public class Balik
    {
        public Balik()
        {
            p_Postari = new List<BalikPostar>();
            p_Chyby = new List<string>();
        }

        public string p_Verzia { get; set; }
        public string p_Vydane { get; set; }
        public string p_Vydal { get; set; }
        public string p_Popis { get; set; }

        /// <summary>
        /// "pridat" alebo "nahradit".
        /// </summary>
        public string p_Rezim { get; set; }
        /// <summary>
        /// The comparison is exact and case-sensitive, so any mode other than the literal nahradit
        /// counts as adding.
        /// </summary>
        public bool p_Nahradit { get { return p_Rezim == "nahradit"; } }

        /// <summary>
        /// Pravidlo kontrolneho suctu, ktorym bol balik vyrobeny.
        /// Ak ho dodavka neuvadza, plati pravidlo 1.
        /// </summary>
        public int p_SucetVerzia { get; set; }

        public IList<BalikPostar> p_Postari { get; private set; }
        public StrukturaPodklad p_Struktura { get; set; }
        public IList<string> p_Chyby { get; private set; }

        public bool p_JeDobra
        {
            // A delivery whose blocks all ended up with zero records still counts as good, as long
            // as no error was recorded.
            get { return p_Chyby.Count == 0 && p_Postari.Count > 0; }
        }

        public int m_PocetZaznamov()
        {
            int ilen = 0;
            foreach (BalikPostar postar in p_Postari)
            {
                ilen += postar.p_Zaznamy.Count;
            }
            return ilen;
        }
    }
}
