/*
 * Loads an external Kurier library from a given path by reflection and calls its runKurierAPI
 * method without a compile-time reference. The constructor works in a fixed order: it checks the
 * arguments, loads the assembly, finds the type, writes the static CommonDb value, builds the
 * instance from the passed connection, and picks the widest runKurierAPI overload, recording which
 * optional arguments it takes. m_Run then builds the argument list to match that overload, invokes
 * it on the stored instance, and turns the returned string into a KurierApiResult. Apart from null
 * arguments and a missing file, setup and call failures surface as InvalidOperationException
 * naming the library.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Kurier
{
    /// <summary>
    /// Tenka obalka nad kniznicou KurierApiDllvDotNet4.dll (trieda KurierApi s metodou runKurierAPI).
    ///
    /// Tato obalka:
    ///  - nacita assembly z explicitne zvolenej cesty,
    ///  - nastavi staticku property CommonDb,
    ///  - vytvori instanciu triedy cez konstruktor, ktory prijme odovzdane databazove spojenie,
    ///  - rata s roznymi overloadmi runKurierAPI (11 / 12 / 13 parametrov) –
    ///    vyberie sa overload s najvacsim poctom parametrov.
    /// </summary>
    public class KurierApiClient : IKurierApiClient
    {
        /// <summary>Plne meno typu KurierApi v assembly.</summary>
        private const string i_sTypeName = "KurierApiDllvDotNet4.KurierApi";

        /// <summary>Meno verejnej metody (case sensitive).</summary>
        private const string i_sMethodName = "runKurierAPI";

        /// <summary>
        /// Pocet parametrov zakladneho overloadu runKurierAPI (bez cisla dokladu a cesty k logu).
        /// </summary>
        private const int i_iRunParamCount = 11;

        /// <summary>
        /// Pocet parametrov overloadu runKurierAPI s cislom dokladu.
        /// </summary>
        private const int i_iRunParamCountDocNum = 12;

        /// <summary>
        /// Pocet parametrov overloadu runKurierAPI s cislom dokladu a cestou k logu.
        /// </summary>
        private const int i_iRunParamCountLog = 13;

        /// <summary>
        /// All four are set once in the constructor and never replaced, so one client stays bound
        /// to one loaded library and one instance.
        /// </summary>
        private readonly Assembly _asmKurier;
        private readonly Type _typKurierApi;
        private readonly object _objKurierApi;
        private readonly MethodInfo _miRun;

        // Flagy, ktore overloady ma akutalna DLL – urcuju mapu argumentov v m_Run.
        private bool _bMaDocNum;
        /// <summary>
        /// Both flags stay false until m_ResolveRunMethod sets them; the constructor always calls
        /// it, so m_Run never sees the unset state.
        /// </summary>
        private bool _bMaCestuLog;

        /// <summary>Databazove spojenie, ktore sa odovzdava do runKurierAPI.</summary>
        private object _objConnection;

        /// <summary>
        /// Konstruktor – nacita kniznicu, nastavi CommonDb, vytvori instanciu KurierApi a najde metodu runKurierAPI.
        /// </summary>
        /// <param name="a_sDllPath">Plna cesta na KurierApiDllvDotNet4.dll.</param>
        /// <param name="a_sCommonDb">Hodnota, ktora sa nastavi do KurierApiDllvDotNet4.KurierApi.CommonDb.</param>
        /// <param name="a_conn">Databazove spojenie, ktore sa prenesie do kniznice (SqlConnection alebo HanaConnection).</param>
        /// <exception cref="ArgumentNullException">Chyba cesta alebo spojenie.</exception>
        /// <exception cref="FileNotFoundException">Kniznica sa nenasla</exception>
        /// <exception cref="InvalidOperationException">Kniznicu sa nepodarilo nacitat alebo nema ocakavany typ, property CommonDb, konstruktor ci overload runKurierAPI.</exception>
        public KurierApiClient(string a_sDllPath, string a_sCommonDb, IDbConnection a_conn) {
            // Checked before any assembly loading, so bad arguments fail without side effects.
            if (string.IsNullOrEmpty(a_sDllPath)) throw new ArgumentNullException("a_sDllPath");
            if (a_conn == null) throw new ArgumentNullException("a_conn");

            if (!File.Exists(a_sDllPath)) {
                throw new FileNotFoundException("Kniznica KurierApi sa nenasla na ceste: " + a_sDllPath, a_sDllPath);
            }

            try {
                // Load failures such as a bad image are wrapped together with the path, so the
                // caller sees which file failed.
                _asmKurier = Assembly.LoadFrom(a_sDllPath);
            } catch (Exception ex) {
                throw new InvalidOperationException("Kniznicu KurierApi sa nepodarilo nacitat: " + a_sDllPath, ex);
            }

            // Passing false makes GetType return null instead of throwing, so a missing type gets
            // the message below.
            _typKurierApi = _asmKurier.GetType(i_sTypeName, false);
            if (_typKurierApi == null) {
                throw new InvalidOperationException(
                    "V assembly '" + _asmKurier.GetName().Name + "' nie je typ " + i_sTypeName + ".");
            }

            // CommonDb is static on the library type, so it is shared by every KurierApi instance
            // in the process; it is set here before the instance is created.
            m_SetCommonDb(a_sCommonDb);
            // Also stores the connection that m_Run passes as the tenth argument, so it must run
            // before any call.
            _objKurierApi = m_CreateInstance(a_conn, a_sDllPath);
            // Also sets _bMaDocNum and _bMaCestuLog, which decide how many arguments m_Run sends.
            _miRun = m_ResolveRunMethod();
        }

        /// <summary>Simple nazov nacitanej assembly (napr. "KurierApiDllvDotNet4H" pre HANA variant).</summary>
        public string p_AssemblyName { get { return _asmKurier.GetName().Name; } }

        /// <summary>
        /// Cesta k logovaciemu suboru, ktora sa odovzda overloadu runKurierAPI s 13 parametrami.
        /// </summary>
        public string p_CestaDllLog { get; set; }

        /// <summary>Databaza. platforma podla assembly suffixu ("H" = HANA, inak MS SQL).</summary>
        public DbPlatform p_Platform {
            get {
                string sName = p_AssemblyName;
                // Only the last character of the simple name matters, in either case:
                // "KurierApiDllvDotNet4H" gives Hana and "KurierApiDllvDotNet4" gives MsSql. Any
                // other name ending in "h" would also count as Hana.
                return (sName.EndsWith("H", StringComparison.OrdinalIgnoreCase)) ? DbPlatform.Hana : DbPlatform.MsSql;
            }
        }
        /// <summary>
        /// Vola overloadu runKurierAPI
        /// </summary>
        /// <param name="a_sScenarNazov">Nazov scenara.</param>
        /// <param name="a_sDbName">Nazov cielovej databazy.</param>
        /// <param name="a_iAbsEntry">AbsEntry dokladu v scenari.</param>
        /// <param name="a_sUuid">UUID odovzdany kniznici.</param>
        /// <param name="a_sAkciaStitok">Volaci parameter stitku.</param>
        /// <param name="a_iPrintFrom">Od ktorej polozky tlacit.</param>
        /// <param name="a_iPrintTo">Do ktorej polozky tlacit.</param>
        /// <param name="a_bApiTable">Priznak API tabulky.</param>
        /// <param name="a_bExpEnd">Priznak ukoncenia exportu.</param>
        /// <param name="a_sObjType">Typ dokladu (ObjType).</param>
        /// <param name="a_sDocNum">Cislo dokladu; odovzda sa len ak ho overload kniznice prijima.</param>
        /// <returns>Výsledok prevolania – obsahuje <c>ErrorCode</c>, <c>IDdoklad</c>, <c>StatusDoklad</c>.</returns>
        /// <exception cref="InvalidOperationException">Volanie runKurierAPI v kniznici zlyhalo.</exception>
        public KurierApiResult m_Run(
            string a_sScenarNazov,
            string a_sDbName,
            int a_iAbsEntry,
            string a_sUuid,
            string a_sAkciaStitok,
            int a_iPrintFrom,
            int a_iPrintTo,
            bool a_bApiTable,
            bool a_bExpEnd,
            string a_sObjType,
            string a_sDocNum
        ) {
            // The order below must match the library's parameters position by position. The eleven
            // base arguments are always added, with the connection tenth and ObjType eleventh,
            // null strings are sent as empty strings, and the capacity covers the widest
            // 13-argument form.
            List<object> lstArgs = new List<object>(i_iRunParamCountLog);
            lstArgs.Add(a_sScenarNazov     ?? "");
            lstArgs.Add(a_sDbName          ?? "");
            lstArgs.Add(a_iAbsEntry);
            lstArgs.Add(a_sUuid            ?? "");
            lstArgs.Add(a_sAkciaStitok     ?? "");
            lstArgs.Add(a_iPrintFrom);
            lstArgs.Add(a_iPrintTo);
            lstArgs.Add(a_bApiTable);
            lstArgs.Add(a_bExpEnd);
            lstArgs.Add(_objConnection);
            lstArgs.Add(a_sObjType         ?? "");

            // DocNum is added only for the 12- and 13-parameter overloads, and the log path only
            // for the 13-parameter one, so the array length always equals the chosen overload's
            // parameter count.
            if (_bMaDocNum)     lstArgs.Add(a_sDocNum ?? "");
            if (_bMaCestuLog)   lstArgs.Add(p_CestaDllLog ?? "");

            object[] arrArgs = lstArgs.ToArray();

            object a_jt;
            try {
                // Reflection wraps exceptions thrown inside runKurierAPI in
                // TargetInvocationException. The inner exception is unwrapped into the message and
                // cause, and scenario, database, AbsEntry, ObjType and assembly are attached in
                // Data. Argument type mismatches are raised by Invoke itself and pass through
                // unwrapped.
                a_jt = _miRun.Invoke(_objKurierApi, arrArgs);
            } catch (TargetInvocationException tie) {
                Exception exInner = tie.InnerException ?? tie;
                throw new InvalidOperationException(
                    "Volanie runKurierAPI zlyhalo (scenar '" + a_sScenarNazov + "', DocEntry " + a_iAbsEntry.ToString() + "): "
                    + exInner.Message, exInner){
                    Data = {
                        {"Scenar",   a_sScenarNazov},
                        {"DbName",   a_sDbName},
                        {"AbsEntry", a_iAbsEntry},
                        {"ObjType",  a_sObjType},
                        {"Assembly", p_AssemblyName}
                    }
                };
            }

            // A return value that is not a string becomes null here, which m_Parse turns into a
            // result with empty raw text and p_IsJson false.
            return KurierApiResult.m_Parse(a_jt as string);
        }

        /// <summary>
        /// Vytvor instanciu triedy KurierApi cez konstruktor s jednym parametrom, ktory prijme
        /// odovzdane databazove spojenie.
        /// </summary>
        /// <param name="a_conn">Databazove spojenie, ktore sa odovzda konstruktoru</param>
        /// <param name="a_sDllPath">Cesta k DLL kniznice (pre chybovu spravu)</param>
        /// <returns>Nova instancia</returns>
        private object m_CreateInstance(IDbConnection a_conn, string a_sDllPath) {
            // Stored before the constructor search, so m_Run later passes the same connection
            // object the instance was built with.
            _objConnection = a_conn;

            ConstructorInfo[] arrCtors = _typKurierApi.GetConstructors();

            foreach (ConstructorInfo ciCtor in arrCtors) {
                ParameterInfo[] arrPi = ciCtor.GetParameters();
                // Only single-parameter constructors count, and the parameter type must accept the
                // connection's runtime type, so a library built for the other database rejects the
                // connection here. The first match in reflection order wins.
                if (arrPi.Length == 1 && arrPi[0].ParameterType.IsInstanceOfType(a_conn)) {
                    return ciCtor.Invoke(new object[] { a_conn });
                }
            }

            // Ziadny konstruktor nesedi – do chybovej spravy uvedieme, co kniznica ocakava.
            string sOcakava = arrCtors.Length > 0 && arrCtors[0].GetParameters().Length == 1
                ? arrCtors[0].GetParameters()[0].ParameterType.FullName : "(neznamy)";

            // The expected type in the message comes only from the first constructor, and shows
            // "(neznamy)" when that one does not take exactly one parameter.
            throw new InvalidOperationException(
                "Nesedi typ databazoveho spojenia pre nacitanu kniznicu KurierApi."
                + Environment.NewLine + "  Kniznica : " + a_sDllPath + " (" + p_AssemblyName + ")"
                + Environment.NewLine + "  Ocakava  : " + sOcakava
                + Environment.NewLine + "  Dostala  : " + a_conn.GetType().FullName
                + Environment.NewLine
                + "Skontroluj, ci je nakonfigurovana DLL pre spravnu platformu (KurierApiDllvDotNet4.dll pre MS SQL, KurierApiDllvDotNet4H.dll pre HANA)."
            );
        }

        /// <summary>
        /// Nájdi overloadu runKurierAPI s najväčším počtom parametrov
        /// (najprv 13, potom 12, potom 11). Nastavi aj asociovane
        /// flagy m_Run – aby vedel, ci pouzit <c>DocNum</c> a/alebo
        /// <c>par_logCesta</c>.
        /// </summary>
        private MethodInfo m_ResolveRunMethod() {
            // One slot per supported parameter count; if two overloads had the same count, the one
            // enumerated last would fill the slot.
            MethodInfo richTop = null, middleMid = null, base11Down = null;

            foreach (MethodInfo miRun in _typKurierApi.GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
                // The name match is ordinal and case-sensitive, only public instance methods are
                // searched, and overloads with other parameter counts are ignored.
                if (!string.Equals(miRun.Name, i_sMethodName, StringComparison.Ordinal)) continue;
                switch (miRun.GetParameters().Length) {
                    case i_iRunParamCountLog:     richTop   = miRun; break;
                    case i_iRunParamCountDocNum:  middleMid = miRun; break;
                    case i_iRunParamCount:        base11Down= miRun; break;
                    default:                      break;
                }
            }

            // Checked widest first, e.g. a library with 11- and 12-parameter forms uses the
            // 12-parameter one, sending DocNum but no log path.
            if (richTop != null) {
                _bMaDocNum   = true;
                _bMaCestuLog = true;
                return richTop;
            }
            if (middleMid != null) {
                _bMaDocNum   = true;
                _bMaCestuLog = false;
                return middleMid;
            }
            if (base11Down != null) {
                _bMaDocNum   = false;
                _bMaCestuLog = false;
                return base11Down;
            }

            // Reached only when no overload has 11, 12 or 13 parameters.
            throw new InvalidOperationException(
                "V "+i_sTypeName+" (" + p_AssemblyName + ") nie je overload " +
                i_sMethodName+" s "+i_iRunParamCount+", "+i_iRunParamCountDocNum+" ani "+i_iRunParamCountLog+" parametrami. Pravdepodobne ide o inu verziu kniznice.");
        }

        /// <summary>
        /// Nastav staticku property <c>CommonDb</c> na KurierApi
        /// (<c>null</c> sa nahradi prazdnym stringom).
        /// </summary>
        private void m_SetCommonDb(string a_sCommonDb) {
            // Null is replaced, so the static property always receives a string.
            if (a_sCommonDb == null) a_sCommonDb = "";

            PropertyInfo prop = _typKurierApi.GetProperty("CommonDb", BindingFlags.Public | BindingFlags.Static);
            // The property must be public, static and have a setter; a read-only property is
            // rejected before any write is tried.
            if (prop == null || !prop.CanWrite) {
                throw new InvalidOperationException(
                    "V " + i_sTypeName + " nie je zapisovatelna staticka property CommonDb.");
            }
            prop.SetValue(null, a_sCommonDb, null);
        }
    }
}
