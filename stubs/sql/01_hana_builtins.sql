-- Stand-in for SAP HANA built-ins on PostgreSQL (not part of the product): the HANA functions,
-- the DUMMY table, the type names and the SYS catalogue views that the code's HANA SQL uses and
-- PostgreSQL lacks. Loaded into schema public (the HANA stand-in puts public on the search_path
-- after the company schema). Rewrites PostgreSQL cannot take as objects (TOP n, NVARCHAR(n),
-- LIKE_REGEXPR, :name) are done by stubs/Sap.Data.Hana/HanaSql.cs instead.
SET search_path = public;

-- SELECT ... FROM DUMMY (unquoted, so it folds to dummy)
CREATE TABLE IF NOT EXISTS public.dummy (dummy VARCHAR(1));
INSERT INTO public.dummy SELECT 'X' WHERE NOT EXISTS (SELECT 1 FROM public.dummy);

-- type names (a domain takes no length: NVARCHAR(n) is rewritten to VARCHAR(n) by the provider)
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'nvarchar') THEN CREATE DOMAIN public.nvarchar AS VARCHAR; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'nclob') THEN CREATE DOMAIN public.nclob AS TEXT; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'clob') THEN CREATE DOMAIN public.clob AS TEXT; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'blob') THEN CREATE DOMAIN public.blob AS BYTEA; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'tinyint') THEN CREATE DOMAIN public.tinyint AS SMALLINT; END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'seconddate') THEN CREATE DOMAIN public.seconddate AS TIMESTAMP; END IF;
END $$;

-- IFNULL(a, b)
CREATE OR REPLACE FUNCTION public.ifnull(anycompatible, anycompatible) RETURNS anycompatible
  LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';

-- ADD_SECONDS / ADD_DAYS / SECONDS_BETWEEN / DAYS_BETWEEN
CREATE OR REPLACE FUNCTION public.add_seconds(TIMESTAMP, NUMERIC) RETURNS TIMESTAMP
  LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * INTERVAL ''1 second''';
CREATE OR REPLACE FUNCTION public.add_seconds(TIMESTAMPTZ, NUMERIC) RETURNS TIMESTAMP
  LANGUAGE sql STABLE AS 'SELECT $1::TIMESTAMP + $2 * INTERVAL ''1 second''';
CREATE OR REPLACE FUNCTION public.add_days(TIMESTAMP, NUMERIC) RETURNS TIMESTAMP
  LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * INTERVAL ''1 day''';
CREATE OR REPLACE FUNCTION public.add_days(TIMESTAMPTZ, NUMERIC) RETURNS TIMESTAMP
  LANGUAGE sql STABLE AS 'SELECT $1::TIMESTAMP + $2 * INTERVAL ''1 day''';
CREATE OR REPLACE FUNCTION public.seconds_between(TIMESTAMPTZ, TIMESTAMPTZ) RETURNS BIGINT
  LANGUAGE sql STABLE AS 'SELECT FLOOR(EXTRACT(EPOCH FROM ($2 - $1)))::BIGINT';
CREATE OR REPLACE FUNCTION public.days_between(TIMESTAMP, TIMESTAMP) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT ($2::DATE - $1::DATE)';

-- MONTH / YEAR / DAYOFMONTH
CREATE OR REPLACE FUNCTION public.month(TIMESTAMP) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT EXTRACT(MONTH FROM $1)::INTEGER';
CREATE OR REPLACE FUNCTION public.year(TIMESTAMP) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT EXTRACT(YEAR FROM $1)::INTEGER';
CREATE OR REPLACE FUNCTION public.dayofmonth(TIMESTAMP) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT EXTRACT(DAY FROM $1)::INTEGER';

-- TO_DATE('yyyy-MM-dd') with one argument (PostgreSQL's own to_date takes two)
CREATE OR REPLACE FUNCTION public.to_date(TEXT) RETURNS DATE
  LANGUAGE sql IMMUTABLE AS 'SELECT $1::DATE';
CREATE OR REPLACE FUNCTION public.to_date(TIMESTAMP) RETURNS DATE
  LANGUAGE sql IMMUTABLE AS 'SELECT $1::DATE';

-- TO_DECIMAL(x [, precision, scale])
CREATE OR REPLACE FUNCTION public.to_decimal(TEXT, INTEGER, INTEGER) RETURNS NUMERIC
  LANGUAGE sql IMMUTABLE AS 'SELECT ROUND(NULLIF(TRIM($1), '''')::NUMERIC, $3)';
CREATE OR REPLACE FUNCTION public.to_decimal(NUMERIC, INTEGER, INTEGER) RETURNS NUMERIC
  LANGUAGE sql IMMUTABLE AS 'SELECT ROUND($1, $3)';
CREATE OR REPLACE FUNCTION public.to_decimal(TEXT) RETURNS NUMERIC
  LANGUAGE sql IMMUTABLE AS 'SELECT NULLIF(TRIM($1), '''')::NUMERIC';
CREATE OR REPLACE FUNCTION public.to_decimal(NUMERIC) RETURNS NUMERIC
  LANGUAGE sql IMMUTABLE AS 'SELECT $1';

-- TO_VARCHAR / TO_NVARCHAR (x [, format]); the HANA date formats used (YYYY-MM-DD HH24:MI:SS) are to_char's
CREATE OR REPLACE FUNCTION public.to_varchar(anyelement) RETURNS VARCHAR
  LANGUAGE sql IMMUTABLE AS 'SELECT $1::TEXT';
CREATE OR REPLACE FUNCTION public.to_varchar(TIMESTAMP, TEXT) RETURNS VARCHAR
  LANGUAGE sql IMMUTABLE AS 'SELECT to_char($1, $2)';
CREATE OR REPLACE FUNCTION public.to_nvarchar(anyelement) RETURNS VARCHAR
  LANGUAGE sql IMMUTABLE AS 'SELECT $1::TEXT';
CREATE OR REPLACE FUNCTION public.to_nvarchar(TIMESTAMP, TEXT) RETURNS VARCHAR
  LANGUAGE sql IMMUTABLE AS 'SELECT to_char($1, $2)';

-- TO_INTEGER / TO_INT / TO_BIGINT
CREATE OR REPLACE FUNCTION public.to_integer(TEXT) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT NULLIF(TRIM($1), '''')::INTEGER';
CREATE OR REPLACE FUNCTION public.to_integer(NUMERIC) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT $1::INTEGER';
CREATE OR REPLACE FUNCTION public.to_bigint(TEXT) RETURNS BIGINT
  LANGUAGE sql IMMUTABLE AS 'SELECT NULLIF(TRIM($1), '''')::BIGINT';

-- LOCATE(haystack, needle)
CREATE OR REPLACE FUNCTION public.locate(TEXT, TEXT) RETURNS INTEGER
  LANGUAGE sql IMMUTABLE AS 'SELECT strpos($1, $2)';

-- CURRENT_IDENTITY_VALUE() after an insert into an identity column (same session)
CREATE OR REPLACE FUNCTION public.current_identity_value() RETURNS BIGINT
  LANGUAGE sql VOLATILE AS 'SELECT lastval()';

-- SYS catalogue views: unquoted SYS.TABLES ... folds to sys.tables; quoted "SYS"."TABLE_COLUMNS" too
CREATE SCHEMA IF NOT EXISTS sys;
CREATE OR REPLACE VIEW sys.schemas AS
  SELECT nspname::VARCHAR AS schema_name, pg_get_userbyid(nspowner)::VARCHAR AS schema_owner FROM pg_namespace;
CREATE OR REPLACE VIEW sys.tables AS
  SELECT table_schema::VARCHAR AS schema_name, table_name::VARCHAR AS table_name
  FROM information_schema.tables WHERE table_type = 'BASE TABLE';
CREATE OR REPLACE VIEW sys.views AS
  SELECT schemaname::VARCHAR AS schema_name, viewname::VARCHAR AS view_name, definition::TEXT AS definition FROM pg_views;
CREATE OR REPLACE VIEW sys.table_columns AS
  SELECT table_schema::VARCHAR AS schema_name, table_name::VARCHAR AS table_name, column_name::VARCHAR AS column_name,
         ordinal_position::INTEGER AS position, UPPER(data_type)::VARCHAR AS data_type_name,
         COALESCE(character_maximum_length, numeric_precision)::INTEGER AS length, numeric_scale::INTEGER AS scale,
         CASE is_nullable WHEN 'YES' THEN 'TRUE' ELSE 'FALSE' END::VARCHAR AS is_nullable,
         column_default::VARCHAR AS default_value, ''::VARCHAR AS comments
  FROM information_schema.columns;
CREATE OR REPLACE VIEW sys.indexes AS
  SELECT schemaname::VARCHAR AS schema_name, tablename::VARCHAR AS table_name, indexname::VARCHAR AS index_name FROM pg_indexes;
CREATE OR REPLACE VIEW sys.objects AS
  SELECT n.nspname::VARCHAR AS schema_name, c.relname::VARCHAR AS object_name,
         CASE c.relkind WHEN 'r' THEN 'TABLE' WHEN 'v' THEN 'VIEW' WHEN 'i' THEN 'INDEX' WHEN 'S' THEN 'SEQUENCE' ELSE 'OTHER' END::VARCHAR AS object_type
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
  UNION ALL
  SELECT n.nspname::VARCHAR, p.proname::VARCHAR, CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END::VARCHAR
  FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
  UNION ALL
  SELECT n.nspname::VARCHAR, t.tgname::VARCHAR, 'TRIGGER'::VARCHAR
  FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE NOT t.tgisinternal;
CREATE OR REPLACE VIEW sys.triggers AS
  SELECT n.nspname::VARCHAR AS schema_name, t.tgname::VARCHAR AS trigger_name, pg_get_triggerdef(t.oid)::TEXT AS definition
  FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE NOT t.tgisinternal;
CREATE OR REPLACE VIEW sys.procedures AS
  SELECT n.nspname::VARCHAR AS schema_name, p.proname::VARCHAR AS procedure_name, pg_get_functiondef(p.oid)::TEXT AS definition
  FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.prokind = 'p';
CREATE OR REPLACE VIEW sys.functions AS
  SELECT n.nspname::VARCHAR AS schema_name, p.proname::VARCHAR AS function_name,
         CASE WHEN p.prokind = 'f' THEN pg_get_functiondef(p.oid) ELSE '' END::TEXT AS definition
  FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.prokind IN ('f', 'w');
CREATE OR REPLACE VIEW sys.users AS
  SELECT UPPER(rolname)::VARCHAR AS user_name FROM pg_roles WHERE rolcanlogin;
CREATE OR REPLACE VIEW sys.roles AS
  SELECT UPPER(rolname)::VARCHAR AS role_name FROM pg_roles WHERE NOT rolcanlogin;
CREATE OR REPLACE VIEW sys.granted_roles AS
  SELECT UPPER(m.rolname)::VARCHAR AS grantee, UPPER(r.rolname)::VARCHAR AS role_name
  FROM pg_auth_members a JOIN pg_roles r ON r.oid = a.roleid JOIN pg_roles m ON m.oid = a.member;

CREATE SCHEMA IF NOT EXISTS "SYS";
CREATE OR REPLACE VIEW "SYS"."TABLE_COLUMNS" AS
  SELECT schema_name AS "SCHEMA_NAME", table_name AS "TABLE_NAME", column_name AS "COLUMN_NAME", position AS "POSITION",
         data_type_name AS "DATA_TYPE_NAME", length AS "LENGTH", scale AS "SCALE", is_nullable AS "IS_NULLABLE"
  FROM sys.table_columns;
CREATE OR REPLACE VIEW "SYS"."TABLES" AS
  SELECT schema_name AS "SCHEMA_NAME", table_name AS "TABLE_NAME" FROM sys.tables;
GRANT USAGE ON SCHEMA sys, "SYS" TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA "SYS" TO PUBLIC;
GRANT SELECT ON public.dummy TO PUBLIC;
