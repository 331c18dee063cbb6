/*
 * Turns a naming mask into generator tokens: {Entry.ObjectID} becomes the object abbreviation plus
 * document number, and {Table.Field} becomes {Table/Field}. Leading slashes and backslashes are
 * removed, and null or blank input gives "".
 */
using System.Text.RegularExpressions;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Namensmaske: Umsetzung in die Tokens des Generators.
    /// {Entry.ObjectID} -> {ObjAbbrev} {ODOC/DocNum}, {Tabelle.Feld} -> {Tabelle/Feld}.
    /// </summary>
    public static class EfmMaska
    {
        private static readonly Regex i_rxEntry = new Regex(@"\{\s*Entry\s*\.\s*ObjectID\s*\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex i_rxBodka = new Regex(@"\{\s*([A-Za-z_][A-Za-z0-9_]*)\s*\.\s*([A-Za-z_][A-Za-z0-9_]*)\s*\}", RegexOptions.Compiled);

        private const string c_sObjectId = "{ObjAbbrev} {ODOC/DocNum}";

        public static string m_NaGenerator(string a_sMaska)
        {
            string t_sMaska = (a_sMaska ?? "").Trim();
            if (t_sMaska.Length == 0) return "";

            // Runs before the general rule, which would otherwise turn {Entry.ObjectID} into
            // {Entry/ObjectID}.
            t_sMaska = i_rxEntry.Replace(t_sMaska, c_sObjectId);
            // Example: "{ OCRD . CardName }" becomes "{OCRD/CardName}".
            t_sMaska = i_rxBodka.Replace(t_sMaska, "{$1/$2}");
            t_sMaska = t_sMaska.TrimStart('\\', '/');
            return t_sMaska;
        }
    }
}
