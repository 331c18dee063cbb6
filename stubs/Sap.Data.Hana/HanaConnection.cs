// Stand-in of the HANA ADO.NET provider's connection (Sap.Data.Hana.v4.5.dll), not the vendor's
// provider: it maps the HANA connection string onto PostgreSQL and hands the work to Npgsql.
// Server host[:port] -> Host/Port (the HANA port 30015 is ignored: CALLAZA_PG_PORT or 5432),
// UserID/Password -> Username/Password, Current Schema -> search_path ("schema", public),
// DatabaseName -> database (else CALLAZA_PG_DB or "callaza"). Database answers the current schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Sap.Data.Hana
{
    public sealed class HanaConnection : DbConnection
    {
        private const int c_iPortHana = 30015;
        private const int c_iPortPg = 5432;
        private const string c_sDbPg = "callaza";

        private readonly NpgsqlConnection _con = new NpgsqlConnection();
        private string _sRetazec = "";
        private string _sSchema = "";
        private string _sServer = "";

        public HanaConnection()
        {
        }

        public HanaConnection(string a_sRetazec)
        {
            ConnectionString = a_sRetazec;
        }

        /// <summary>Spojenie na PostgreSQL, cez ktore ide vsetka praca.</summary>
        internal NpgsqlConnection p_Npgsql { get { return _con; } }

        public override string ConnectionString
        {
            get { return _sRetazec; }
            set
            {
                _sRetazec = value ?? "";
                _con.ConnectionString = m_RetazecPg(_sRetazec);
            }
        }

        /// <summary>Aktualna schema (firemna databaza), ako ju vracia HANA.</summary>
        public override string Database
        {
            // Schema z retazca (alebo z ChangeDatabase), bez dotazu: pocas otvoreneho readera by
            // druhy prikaz na tom istom spojeni zlyhal.
            get { return _sSchema; }
        }

        public override string DataSource { get { return _sServer; } }
        public override string ServerVersion { get { return _con.ServerVersion; } }
        public override ConnectionState State { get { return _con.State; } }
        public override int ConnectionTimeout { get { return _con.ConnectionTimeout; } }

        public override void Open()
        {
            _con.Open();
        }

        public override void Close()
        {
            _con.Close();
        }

        public override void ChangeDatabase(string a_sSchema)
        {
            _sSchema = a_sSchema ?? "";
            // This stub switches schema by setting PostgreSQL's search_path for the whole session
            // (false means not only for the current transaction), so it needs an open connection
            // with no reader open on it; _sSchema is updated before the command runs and stays
            // changed even if the command fails.
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT set_config('search_path', @p, false)", _con))
            {
                cmd.Parameters.AddWithValue("p", m_SearchPath(_sSchema));
                cmd.ExecuteNonQuery();
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel a_uroven)
        {
            return new HanaTransaction(this, _con.BeginTransaction(a_uroven));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new HanaCommand("", this);
        }

        public new HanaCommand CreateCommand()
        {
            return new HanaCommand("", this);
        }

        protected override void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
                _con.Dispose();
            base.Dispose(a_bDisposing);
        }

        /// <summary>HANA retazec (Server=host:port;UserID=..;Password=..;Current Schema=..) na retazec Npgsql.</summary>
        private string m_RetazecPg(string a_sRetazec)
        {
            Dictionary<string, string> dic = m_Kluce(a_sRetazec);
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();

            string sServer = m_Hodnota(dic, "server", "servernode", "data source", "host");
            _sServer = sServer;
            string sHost = sServer;
            int iPort = 0;
            int n = sServer.LastIndexOf(':');
            if (n >= 0)
            {
                int.TryParse(sServer.Substring(n + 1), out iPort);
                sHost = sServer.Substring(0, n);
            }
            // Prvy z viacerych uzlov (host1:port1,host2:port2).
            int iCiarka = sHost.IndexOf(',');
            if (iCiarka >= 0)
                sHost = sHost.Substring(0, iCiarka);
            if (sHost.Trim().Length == 0)
                sHost = m_Env("CALLAZA_PG_HOST", "127.0.0.1");
            if (iPort <= 0 || iPort == c_iPortHana)
                iPort = int.Parse(m_Env("CALLAZA_PG_PORT", c_iPortPg.ToString()));
            b.Host = sHost.Trim();
            b.Port = iPort;

            string sUser = m_Hodnota(dic, "userid", "user id", "uid", "user", "username");
            b.Username = sUser.Length > 0 ? sUser : m_Env("CALLAZA_PG_USER", "callaza");
            string sHeslo = m_Hodnota(dic, "password", "pwd");
            // The CALLAZA_PG_* variables, which the vendor's provider never reads, fill in only
            // what the string lacks; the password default applies only when neither UserID nor
            // Password is given, so "UserID=a" alone connects as a with an empty password.
            b.Password = sHeslo.Length > 0 || sUser.Length > 0 ? sHeslo : m_Env("CALLAZA_PG_PASSWORD", "callaza");
            string sDb = m_Hodnota(dic, "databasename", "database name", "database");
            b.Database = sDb.Length > 0 ? sDb : m_Env("CALLAZA_PG_DB", c_sDbPg);

            _sSchema = m_Hodnota(dic, "current schema", "currentschema", "cs");
            b.SearchPath = m_SearchPath(_sSchema);

            int iTimeout;
            // Npgsql accepts at most 1024 seconds here, hence the cap; zero, negative or
            // unparsable values keep Npgsql's default.
            if (int.TryParse(m_Hodnota(dic, "connection timeout", "connect timeout", "timeout"), out iTimeout) && iTimeout > 0)
                b.Timeout = Math.Min(iTimeout, 1024);
            return b.ConnectionString;
        }

        /// <summary>Schema firmy (v uvodzovkach, meno je citlive na velkost) a public s nahradami HANA funkcii.</summary>
        private static string m_SearchPath(string a_sSchema)
        {
            if (string.IsNullOrEmpty(a_sSchema))
                return "public";
            return "\"" + a_sSchema.Replace("\"", "\"\"") + "\", public";
        }

        private static string m_Env(string a_sMeno, string a_sPredvolena)
        {
            string s = (Environment.GetEnvironmentVariable(a_sMeno) ?? "").Trim();
            return s.Length > 0 ? s : a_sPredvolena;
        }

        private static string m_Hodnota(Dictionary<string, string> a_dic, params string[] a_asKluce)
        {
            foreach (string sKluc in a_asKluce)
            {
                string s;
                if (a_dic.TryGetValue(sKluc, out s))
                    return s;
            }
            return "";
        }

        /// <summary>Kluc=hodnota oddelene ';', hodnota moze byt v uvodzovkach so zdvojenymi uvodzovkami.</summary>
        private static Dictionary<string, string> m_Kluce(string a_sRetazec)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string s = a_sRetazec ?? "";
            int i = 0;
            while (i < s.Length)
            {
                int iRovna = s.IndexOf('=', i);
                if (iRovna < 0)
                    break;
                string sKluc = s.Substring(i, iRovna - i).Trim().Trim(';').Trim();
                i = iRovna + 1;
                while (i < s.Length && s[i] == ' ')
                    i++;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (i < s.Length && (s[i] == '"' || s[i] == '\''))
                {
                    char cUv = s[i++];
                    while (i < s.Length)
                    {
                        if (s[i] == cUv)
                        {
                            if (i + 1 < s.Length && s[i + 1] == cUv)
                            {
                                sb.Append(cUv);
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    int iBodkoc = s.IndexOf(';', i);
                    i = iBodkoc < 0 ? s.Length : iBodkoc + 1;
                }
                else
                {
                    int iBodkoc = s.IndexOf(';', i);
                    int iKoniec = iBodkoc < 0 ? s.Length : iBodkoc;
                    sb.Append(s.Substring(i, iKoniec - i).Trim());
                    i = iKoniec + 1;
                }
                if (sKluc.Length > 0)
                    dic[sKluc] = sb.ToString();
            }
            return dic;
        }
    }
}
