-- Stand-in for the ERP host's company database on PostgreSQL (not part of the product), for the
-- bank segment (004_CALLAZABANKA): the host's tables its exporters and forms read that
-- 02_erp_tables.sql lacks, with only the columns they read. Run in the company schema.

-- outgoing payments and the journal lines of their entries (the segment adds U_CALLAZA_BZPP1..4)
CREATE TABLE "OVPM" ("DocEntry" INTEGER PRIMARY KEY, "DocNum" INTEGER, "CardCode" VARCHAR(15), "CardName" VARCHAR(100),
  "DocCurr" VARCHAR(3), "DocTotal" NUMERIC(19,6), "DocTotalFC" NUMERIC(19,6), "DocDueDate" TIMESTAMP,
  "PayMth" VARCHAR(15), "TransId" INTEGER);
CREATE TABLE "JDT1" ("TransId" INTEGER, "Line_ID" INTEGER);

-- bank accounts of business partners, countries
CREATE TABLE "OCRB" ("AbsEntry" INTEGER, "CardCode" VARCHAR(15), "BankCode" VARCHAR(30), "Account" VARCHAR(50),
  "IBAN" VARCHAR(50), "SwiftNum" VARCHAR(50), "AcctName" VARCHAR(250), "Street" VARCHAR(100), "ZipCode" VARCHAR(20),
  "City" VARCHAR(100), "Country" VARCHAR(3));
CREATE TABLE "OCRY" ("Code" VARCHAR(3), "Name" VARCHAR(100));

-- the user fields of the tables (the client keeps them in CUFD; here they are the U_ columns)
CREATE VIEW "CUFD" AS SELECT c.table_name::VARCHAR(128) AS "TableID", substr(c.column_name, 3)::VARCHAR(128) AS "AliasID"
  FROM information_schema.columns c WHERE c.table_schema = current_schema() AND c.column_name LIKE 'U\_%';
