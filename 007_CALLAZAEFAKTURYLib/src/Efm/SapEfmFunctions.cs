/*
 * Implements the sap: extension functions used in validation XPath. Arguments arrive as objects
 * and pass through shared helpers: ToStr gives text, ToDecimal parses invariant numbers, ToInt
 * rounds them, and ToBool applies XPath-style truth. Comparisons are numeric when both sides parse
 * as numbers and ordinal text otherwise. All parsing and formatting use the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Extensionsfunktionen (Namespace sap:) fuer XPath-Ausdruecke.
    /// Parameter kommen als XPathNodeIterator, string, double, bool
    /// bzw. xsl:variable-RTF als XPathNavigator; Rueckgaben sind string, double oder bool.
    /// </summary>
    public sealed class SapEfmFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string roundup(object value, object decimals)
        {
            decimal? d = ToDecimal(value);
            int n = ToInt(decimals);
            if (d == null) return "NaN";
            if (n < 0) n = 0;
            // Math.Round on decimal accepts at most 28 digits, so the count is clamped to 0..28.
            if (n > 28) n = 28;
            // Example: roundup(2.345, 2) gives "2.35" and roundup(-2.5, 0) gives "-3". Non-numeric
            // input gives "NaN".
            return Math.Round(d.Value, n, MidpointRounding.AwayFromZero).ToString("F" + n.ToString(), Inv);
        }

        public string formatDate(object value, object inputFormat, object outputFormat)
        {
            string s = ToStr(value).Trim();
            if (s.Length == 0) return "";
            DateTime dt;
            // Tries the exact input pattern first, then a general invariant parse. The yyyyMMdd
            // text written by the DataSource builder fits an exact pattern.
            if (DateTime.TryParseExact(s, ToStr(inputFormat), Inv, DateTimeStyles.None, out dt) ||
                DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt)) return dt.ToString(ToStr(outputFormat), Inv);
            return s; // neplatny datum: vstup bez zmeny
        }

        public string left(object value, object length)
        {
            string s = ToStr(value);
            int l = ToInt(length);
            // A non-positive or non-numeric length gives "", and a length beyond the text returns
            // it whole.
            if (l <= 0) return "";
            return s.Length <= l ? s : s.Substring(0, l);
        }

        public string right(object value, object length)
        {
            string s = ToStr(value);
            int l = ToInt(length);
            if (l <= 0) return "";
            return s.Length <= l ? s : s.Substring(s.Length - l);
        }

        public double sum(object values)
        {
            decimal sum = 0m;
            // One non-numeric item makes the whole sum NaN, and an empty set sums to 0. Adding in
            // decimal makes 0.1 + 0.2 exactly 0.3 before the final cast.
            foreach (string s in ToStrings(values))
            {
                decimal d;
                if (!decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out d)) return double.NaN;
                sum += d;
            }
            return (double)sum;
        }

        public bool equal(object a, object b)
        {
            decimal? da = ToDecimal(a), db = ToDecimal(b);
            // Example: "1.0" and 1 are equal as numbers, while "abc" and "ABC" differ because text
            // is compared ordinally.
            if (da != null && db != null) return da.Value == db.Value;
            return string.Equals(ToStr(a), ToStr(b), StringComparison.Ordinal);
        }

        public bool notEqual(object a, object b) { return !equal(a, b); }

        public bool equalOrGreater(object a, object b) { return Compare(a, b) >= 0; }
        public bool equalOrLess(object a, object b) { return Compare(a, b) <= 0; }
        public bool greater(object a, object b) { return Compare(a, b) > 0; }
        public bool less(object a, object b) { return Compare(a, b) < 0; }

        private static int Compare(object a, object b)
        {
            decimal? da = ToDecimal(a), db = ToDecimal(b);
            if (da != null && db != null) return da.Value.CompareTo(db.Value);
            // If only one side is numeric, text comparison is used, e.g. "10" against "x" compares
            // "1" with "x".
            return string.CompareOrdinal(ToStr(a), ToStr(b));
        }

        public bool logicalAnd(object a, object b) { return ToBool(a) && ToBool(b); }
        public bool logicalOr(object a, object b) { return ToBool(a) || ToBool(b); }
        public bool logicalNot(object a) { return !ToBool(a); }

        // format(spec) bis format(spec, a1..a5); Argumente werden als Text eingesetzt
        public string format(object f) { return Format(f); }
        public string format(object f, object a1) { return Format(f, a1); }
        public string format(object f, object a1, object a2) { return Format(f, a1, a2); }
        public string format(object f, object a1, object a2, object a3) { return Format(f, a1, a2, a3); }
        public string format(object f, object a1, object a2, object a3, object a4) { return Format(f, a1, a2, a3, a4); }
        public string format(object f, object a1, object a2, object a3, object a4, object a5) { return Format(f, a1, a2, a3, a4, a5); }

        private static string Format(object f, params object[] args)
        {
            // Arguments are turned into strings first, so a numeric spec such as {0:N2} leaves
            // them unchanged.
            return string.Format(Inv, ToStr(f), args.Select(a => (object)ToStr(a)).ToArray());
        }

        internal static string ToStr(object v)
        {
            // Node sets give only their first node's value, as XPath string() does, and an empty
            // set gives "".
            if (v == null) return "";
            string s = v as string;
            if (s != null) return s;
            if (v is double) return NumberToString((double)v);
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is IFormattable) return ((IFormattable)v).ToString(null, Inv);
            XPathNavigator nav = v as XPathNavigator;  // xsl:variable-RTF
            if (nav != null) return nav.Value;
            foreach (string x in ToStrings(v)) return x;
            return "";
        }

        internal static IEnumerable<string> ToStrings(object v)
        {
            XPathNodeIterator it = v as XPathNodeIterator;
            if (it != null)
            {
                // Cloning leaves the caller's iterator at its position so it can be read again.
                it = it.Clone();
                while (it.MoveNext()) yield return it.Current.Value;
                yield break;
            }
            if (v is string || v is double || v is bool || v is XPathNavigator)
            {
                yield return ToStr(v);
                yield break;
            }
            // Other enumerables give each item's value, using XPathItem.Value where available;
            // anything else gives nothing.
            IEnumerable seq = v as IEnumerable;
            if (seq != null)
            {
                foreach (object o in seq)
                {
                    XPathItem xi = o as XPathItem;
                    yield return xi != null ? xi.Value : ToStr(o);
                }
                yield break;
            }
        }

        internal static decimal? ToDecimal(object v)
        {
            if (v is double)
            {
                double d = (double)v;
                // NaN, infinities and doubles beyond decimal's range give null.
                if (double.IsNaN(d) || double.IsInfinity(d)) return null;
                try { return (decimal)d; } catch (OverflowException) { return null; }
            }
            string s = ToStr(v).Trim();
            decimal result;
            // Example: "1e3" gives 1000, but "1,5" gives null because grouping separators are not
            // allowed.
            return s.Length > 0 && decimal.TryParse(s, NumberStyles.Float, Inv, out result) ? result : (decimal?)null;
        }

        private static int ToInt(object v)
        {
            decimal? d = ToDecimal(v);
            // Non-numeric input gives 0, and halves round away from zero, e.g. 2.5 becomes 3.
            return d == null ? 0 : (int)Math.Round(d.Value, 0, MidpointRounding.AwayFromZero);
        }

        internal static bool ToBool(object v)
        {
            if (v == null) return false;
            if (v is bool) return (bool)v;
            // Numbers are true unless 0 or NaN, and strings unless empty.
            if (v is double) { double d = (double)v; return d != 0 && !double.IsNaN(d); }
            string s = v as string;
            if (s != null) return s.Length > 0;
            if (v is XPathNavigator) return true;
            XPathNodeIterator it = v as XPathNodeIterator;
            if (it != null) return it.Clone().MoveNext();
            IEnumerable e = v as IEnumerable;
            // A non-empty enumerable is true, and any other object that is not enumerable also
            // counts as true.
            return e == null || e.GetEnumerator().MoveNext();
        }

        // string(double) v XPath-Syntax: 1 -> "1" (nicht "1E+00"), 0.5 -> "0.5", NaN/Infinity
        private static string NumberToString(double d)
        {
            if (double.IsNaN(d)) return "NaN";
            if (double.IsPositiveInfinity(d)) return "Infinity";
            if (double.IsNegativeInfinity(d)) return "-Infinity";
            // Example: -3.0 gives "-3". Whole numbers of 1e15 or more go through decimal, and
            // values beyond decimal's range use round-trip format.
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return d.ToString("0", Inv);
            try { decimal m = (decimal)d; return m.ToString(Inv); }
            catch (OverflowException) { return d.ToString("R", Inv); }
        }
    }
}
