/*
 * Plain result objects for talking to a Postar. SpracovanaPosta holds the counts, error details,
 * raw response and text lines from processing downloaded XML. ReceiveResult holds the list of
 * received messages as PrijataSprava items, along with warnings and errors. The collection
 * properties are created in the constructors and have private setters, so they are never null, and
 * callers fill them by adding items.
 */
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Vysledok spracovania doslych XML od Postara.
    /// </summary>
    public class SpracovanaPosta
    {
        public SpracovanaPosta()
        {
            // Callers append lines to this list, so it must exist before the first Add.
            p_Riadky = new List<string>();
        }

        public string p_Postar { get; set; }
        public string p_Scenar { get; set; }
        public bool p_Odpovedal { get; set; }
        public int p_Sprav { get; set; }
        public int p_Stiahnutych { get; set; }
        public int p_Chyb { get; set; }
        public int p_UzStiahnutych { get; set; }
        public int p_Potvrdeni { get; set; }
        public int p_PotvrdeniZapisanych { get; set; }
        public int p_PotvrdeniNesparovanych { get; set; }
        public string p_ErrorCode { get; set; }
        public string p_ErrorMsg { get; set; }
        public string p_Raw { get; set; }
        public IList<string> p_Riadky { get; private set; }
    }

    // ------------------------------------------------------------------
    //  Prijem (Receive) - zoznam prijatych sprav
    // ------------------------------------------------------------------

    public class PrijataSprava
    {
        public string p_Id { get; set; }
        public string p_Postar { get; set; }
        public string p_Stav { get; set; }
        public string p_Cas { get; set; }
        public string p_Odosielatel { get; set; }
        public string p_OdosielatelId { get; set; }
        public string p_OdosielatelIc { get; set; }
        public string p_Subor { get; set; }

        /// <summary>
        /// Identifikacia odosielatela pre zobrazenie v zozname.
        /// </summary>
        public string p_OdosielatelPopis
        {
            // Order of choice: the name plus an identifier, which is the Id or else the IC. If
            // there is no name, the Id is used, then the IC, and otherwise "". Example: name
            // "Firma A", empty Id, IC "123" gives "Firma A (123)".
            get
            {
                if (!string.IsNullOrEmpty(p_Odosielatel))
                {
                    string sId = string.IsNullOrEmpty(p_OdosielatelId) ? p_OdosielatelIc : p_OdosielatelId;
                    return string.IsNullOrEmpty(sId) ? p_Odosielatel : p_Odosielatel + " (" + sId + ")";
                }
                return !string.IsNullOrEmpty(p_OdosielatelId) ? p_OdosielatelId : (p_OdosielatelIc ?? "");
            }
        }

        public override string ToString()
        {
            string sOd = p_OdosielatelPopis;
            // Example: Postar "P1", Id "42" and the sender above give "P1  42  od Firma A (123)".
            // With no sender, the "od" part is left out.
            return (p_Postar ?? "") + "  " + (p_Id ?? "") + (string.IsNullOrEmpty(sOd) ? "" : "  od " + sOd);
        }
    }

    public class ReceiveResult
    {
        /// <summary>
        /// Both lists start empty, so a failed or empty receive still has lists that can be
        /// iterated.
        /// </summary>
        public ReceiveResult()
        {
            p_Spravy = new List<PrijataSprava>();
            p_Varovania = new List<string>();
        }

        public string p_Postar { get; set; }
        public string p_Scenar { get; set; }
        public bool p_Odpovedal { get; set; }
        public IList<PrijataSprava> p_Spravy { get; private set; }

        /// <summary>
        /// Varovania pri spracovani odpovede.
        /// </summary>
        public IList<string> p_Varovania { get; private set; }

        public string p_ErrorCode { get; set; }
        public string p_ErrorMsg { get; set; }
        public string p_Raw { get; set; }
    }
}
