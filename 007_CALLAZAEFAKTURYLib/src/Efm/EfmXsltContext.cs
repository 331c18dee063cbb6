/*
 * Supplies the XPath context for validation expressions. The prefix sap maps to the extension
 * namespace, and calls in that namespace are bound by reflection to public instance methods of
 * SapEfmFunctions with the same name and argument count. Variables are not supported, and
 * whitespace is not preserved.
 */
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    internal sealed class EfmXsltContext : XsltContext
    {
        private const string ExtensionNs = "urn:SAPBusinessOne:formatdefinition:extension";

        private readonly SapEfmFunctions sap;

        public EfmXsltContext(SapEfmFunctions sap) : base(new NameTable())
        {
            this.sap = sap;
            AddNamespace("sap", ExtensionNs);
        }

        public override bool PreserveWhitespace(XPathNavigator node) { return false; }
        public override bool Whitespace { get { return true; } }
        public override int CompareDocument(string baseUri, string nextbaseUri) { return 0; }
        public override IXsltContextVariable ResolveVariable(string prefix, string name) { return null; }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] argTypes)
        {
            // Functions outside the extension namespace are not resolved here.
            if (LookupNamespace(prefix) != ExtensionNs) return null; // nicht unsere Funktion
            // Overloads are told apart only by argument count, which lets format take one to six
            // arguments; the first match wins.
            MethodInfo method = typeof(SapEfmFunctions).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argTypes.Length);
            // An unknown name or argument count raises an XPathException naming the function.
            if (method == null) throw new XPathException("Neznáma funkcia sap:" + name + " (" + argTypes.Length + " parametre)");
            return new SapFunction(sap, method, argTypes.Length);
        }

        private sealed class SapFunction : IXsltContextFunction
        {
            private readonly SapEfmFunctions target;
            private readonly MethodInfo method;
            private readonly int count;

            public SapFunction(SapEfmFunctions target, MethodInfo method, int count)
            {
                this.target = target; this.method = method; this.count = count;
            }

            public int Minargs { get { return count; } }
            public int Maxargs { get { return count; } }
            public XPathResultType ReturnType { get { return XPathResultType.Any; } }
            /// <summary>
            /// Every argument is declared Any, so node sets, strings, numbers and booleans reach
            /// the method without conversion.
            /// </summary>
            public XPathResultType[] ArgTypes { get { return Enumerable.Repeat(XPathResultType.Any, count).ToArray(); } }

            public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
            {
                // Arguments go straight to the method, and its return value becomes the XPath
                // result.
                return method.Invoke(target, args);
            }
        }
    }
}
