// Stand-in of the HANA ADO.NET provider's command (Sap.Data.Hana.v4.5.dll), not the vendor's
// provider: runs the SQL on PostgreSQL through Npgsql after HanaSql.m_Prepis rewrites the few
// HANA forms PostgreSQL cannot run. Parameters and readers are Npgsql's own.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Sap.Data.Hana
{
    public sealed class HanaCommand : DbCommand
    {
        private readonly NpgsqlCommand _cmd = new NpgsqlCommand();
        private HanaConnection _con;
        private HanaTransaction _tr;
        private string _sText = "";

        public HanaCommand()
        {
        }

        public HanaCommand(string a_sText)
        {
            CommandText = a_sText;
        }

        public HanaCommand(string a_sText, HanaConnection a_con)
        {
            CommandText = a_sText;
            Connection = a_con;
        }

        public override string CommandText
        {
            get { return _sText; }
            set { _sText = value ?? ""; }
        }

        public override int CommandTimeout
        {
            get { return _cmd.CommandTimeout; }
            set { _cmd.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _cmd.CommandType; }
            set { _cmd.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _cmd.UpdatedRowSource; }
            set { _cmd.UpdatedRowSource = value; }
        }

        public new HanaConnection Connection
        {
            get { return _con; }
            set
            {
                _con = value;
                _cmd.Connection = value != null ? value.p_Npgsql : null;
            }
        }

        protected override DbConnection DbConnection
        {
            get { return _con; }
            set
            {
                HanaConnection con = value as HanaConnection;
                if (value != null && con == null)
                    throw new InvalidOperationException("HanaCommand potrebuje HanaConnection.");
                Connection = con;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _cmd.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _tr; }
            set
            {
                HanaTransaction tr = value as HanaTransaction;
                if (value != null && tr == null)
                    throw new InvalidOperationException("HanaCommand potrebuje HanaTransaction.");
                _tr = tr;
                _cmd.Transaction = tr != null ? tr.p_Npgsql : null;
            }
        }

        public override void Cancel()
        {
            _cmd.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            m_Priprav();
            return _cmd.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            m_Priprav();
            return _cmd.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior a_sposob)
        {
            m_Priprav();
            return _cmd.ExecuteReader(a_sposob);
        }

        public override void Prepare()
        {
            m_Priprav();
            _cmd.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return _cmd.CreateParameter();
        }

        protected override void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
                _cmd.Dispose();
            base.Dispose(a_bDisposing);
        }

        /// <summary>
        /// Every execute and Prepare copies the text into the Npgsql command only at this point,
        /// rewritten by HanaSql.m_Prepis when CommandType is Text, so CommandText still returns the
        /// HANA text while PostgreSQL runs different SQL; the vendor's provider talks to HANA
        /// itself and has no such step.
        /// </summary>
        private void m_Priprav()
        {
            _cmd.CommandText = CommandType == CommandType.Text ? HanaSql.m_Prepis(_sText) : _sText;
        }
    }

    // Stand-in of the provider's transaction: the PostgreSQL transaction under the HanaConnection.
    public sealed class HanaTransaction : DbTransaction
    {
        private readonly HanaConnection _con;
        private readonly NpgsqlTransaction _tr;

        internal HanaTransaction(HanaConnection a_con, NpgsqlTransaction a_tr)
        {
            _con = a_con;
            _tr = a_tr;
        }

        internal NpgsqlTransaction p_Npgsql { get { return _tr; } }

        public new HanaConnection Connection { get { return _con; } }
        protected override DbConnection DbConnection { get { return _con; } }
        public override IsolationLevel IsolationLevel { get { return _tr.IsolationLevel; } }

        public override void Commit()
        {
            _tr.Commit();
        }

        public override void Rollback()
        {
            _tr.Rollback();
        }

        protected override void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
                _tr.Dispose();
            base.Dispose(a_bDisposing);
        }
    }
}
