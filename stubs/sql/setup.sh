#!/usr/bin/env bash
# Stand-in database for the ERP's HANA server (not part of the product): creates a PostgreSQL
# database and loads the HANA built-ins, the ERP host's tables, the tables the DI API stand-in
# (stubs/SAPbobsCOM/di_api_tables.sql) works on, the segment's own user tables, and the ERP's own account of the
# company schema (B1_<hex>_RW) with its read/write role.
#
# Connection conventions shared by the HANA provider stand-in (stubs/Sap.Data.Hana) and the DI API
# stand-in (stubs/SAPbobsCOM); every value can be overridden by the environment variable named:
#   host      CALLAZA_PG_HOST      127.0.0.1
#   port      CALLAZA_PG_PORT      5432       (the HANA port 30015 in a connection string is ignored)
#   user      CALLAZA_PG_USER      callaza    (UserID of the connection string, when it has one)
#   password  CALLAZA_PG_PASSWORD  callaza
#   database  CALLAZA_PG_DB        callaza    (DatabaseName of the connection string, when it has one)
#   company   CALLAZA_FIRMA_DB     SBODEMO_SK (schema = the company database, "Current Schema")
#   common DB CALLAZA_COMMON_DB    DF_Common  (schema in the same database)
# The database is dropped and made anew on every run unless CALLAZA_PG_KEEP=1 and it already exists.
# Usage: bash stubs/sql/setup.sh            (as root or as a PostgreSQL superuser)
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$(cd ../.. && pwd)"

HOST="${CALLAZA_PG_HOST:-127.0.0.1}"
PORT="${CALLAZA_PG_PORT:-5432}"
USR="${CALLAZA_PG_USER:-callaza}"
PWD_="${CALLAZA_PG_PASSWORD:-callaza}"
DB="${CALLAZA_PG_DB:-callaza}"
FIRMA="${CALLAZA_FIRMA_DB:-SBODEMO_SK}"
COMMON="${CALLAZA_COMMON_DB:-DF_Common}"

# start the local cluster when it is down (Debian's postgresql packages)
if command -v pg_lsclusters >/dev/null 2>&1; then
  if [ -z "$(pg_lsclusters -h 2>/dev/null)" ]; then
    VER="$(ls /usr/lib/postgresql | sort -n | tail -1)"
    pg_createcluster "$VER" main >/dev/null
  fi
  pg_lsclusters -h | while read -r ver name port status rest; do
    if [ "$status" != "online" ] && [ "$port" = "$PORT" ]; then pg_ctlcluster "$ver" "$name" start; fi
  done
fi

# superuser psql: the postgres account when we are root, else the caller's own
su_psql() {
  if [ "$(id -u)" = "0" ]; then su postgres -c "psql -X -q -v ON_ERROR_STOP=1 -p $PORT $(printf '%q ' "$@")"
  else psql -X -q -v ON_ERROR_STOP=1 -h "$HOST" -p "$PORT" "$@"; fi
}
for i in $(seq 1 30); do su_psql -d postgres -c "SELECT 1" >/dev/null 2>&1 && break; sleep 1; done

su_psql -d postgres -c "DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$USR') THEN CREATE ROLE \"$USR\" LOGIN PASSWORD '$PWD_' CREATEDB CREATEROLE;
  ELSE ALTER ROLE \"$USR\" LOGIN PASSWORD '$PWD_'; END IF; END \$\$;"

EXISTS="$(su_psql -d postgres -tA -c "SELECT 1 FROM pg_database WHERE datname = '$DB'")"
if [ "${CALLAZA_PG_KEEP:-0}" = "1" ] && [ "$EXISTS" = "1" ]; then
  echo "database $DB kept"; exit 0
fi
if [ "$EXISTS" = "1" ]; then
  su_psql -d postgres -c "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = '$DB' AND pid <> pg_backend_pid()" >/dev/null
  su_psql -d postgres -c "DROP DATABASE \"$DB\""
fi
su_psql -d postgres -c "CREATE DATABASE \"$DB\" OWNER \"$USR\" ENCODING 'UTF8' TEMPLATE template0"

export PGPASSWORD="$PWD_"
run() { psql -X -q -v ON_ERROR_STOP=1 -h "$HOST" -p "$PORT" -U "$USR" -d "$DB" "$@"; }
run -c "CREATE SCHEMA \"$FIRMA\"; CREATE SCHEMA \"$COMMON\";"
run -f 01_hana_builtins.sql
{ echo "SET search_path = \"$FIRMA\", public;"; cat 02_erp_tables.sql "$ROOT/stubs/SAPbobsCOM/di_api_tables.sql" "$ROOT/007_CALLAZAEFAKTURYLib/SqlSource/CALLAZA_UserTables.sql"; } | run
{ echo "SET search_path = \"$FIRMA\", public;"; cat 03_banka_tables.sql; } | run

# the ERP's own account of the company schema, B1_<hex of the schema name>_RW, with its role holding the
# schema's read and write (SYS.GRANTED_ROLES shows it; InstalaciaKonta copies it to the operating account).
# The account is named unquoted (PostgreSQL keeps it in lower case), the role in capitals as the catalogue
# view gives it; roles are the cluster's, so they are made once and only given the rights of this database.
SAP="B1_$(printf '%s' "$FIRMA" | od -An -tx1 | tr -d ' \n' | tr a-f A-F)_RW"
run -c "DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = lower('$SAP')) THEN CREATE ROLE $SAP LOGIN; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '${SAP}_ROLE') THEN CREATE ROLE \"${SAP}_ROLE\"; END IF; END \$\$;
  GRANT \"${SAP}_ROLE\" TO $SAP;
  GRANT USAGE ON SCHEMA \"$FIRMA\" TO \"${SAP}_ROLE\";
  GRANT SELECT, INSERT, UPDATE, DELETE ON ALL TABLES IN SCHEMA \"$FIRMA\" TO \"${SAP}_ROLE\";
  ALTER DEFAULT PRIVILEGES IN SCHEMA \"$FIRMA\" GRANT SELECT, INSERT, UPDATE, DELETE ON TABLES TO \"${SAP}_ROLE\";"
echo "database $DB on $HOST:$PORT ready: schemas $FIRMA (company), $COMMON (common DB), user $USR"
