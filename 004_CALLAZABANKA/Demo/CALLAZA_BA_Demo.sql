-- Demo data of the bank segment for the host example (stubs/Host, --segment banka) on the stand-in
-- database: company, banks, payment methods, partners with their bank accounts, outgoing payments,
-- their batches in @CALLAZA_BABO1 and one sort definition. Load it in the company schema after the
-- segment's first start (which makes its tables and fields):
--   PGPASSWORD=callaza psql -h 127.0.0.1 -U callaza -d callaza -v ON_ERROR_STOP=1 -f 004_CALLAZABANKA/Demo/CALLAZA_BA_Demo.sql
SET search_path = "SBODEMO_SK", public;

INSERT INTO "OADM" ("CompnyName", "Country", "FreeZoneNo", "Phone1", "MainCurncy")
  SELECT 'Dodávateľ s.r.o.', 'SK', '12345678', '+421 2 1234 5678', 'EUR' WHERE NOT EXISTS (SELECT 1 FROM "OADM");
INSERT INTO "ADM1" ("Code", "Street", "StreetNo", "City", "ZipCode", "Country")
  SELECT 1, 'Hlavná', '1', 'Bratislava', '81101', 'SK' WHERE NOT EXISTS (SELECT 1 FROM "ADM1");
INSERT INTO "OCRY" ("Code", "Name") VALUES ('SK', 'Slovensko'), ('CZ', 'Česko'), ('DE', 'Nemecko');

INSERT INTO "ODSC" ("BankCode", "BankName", "SwiftNum", "CountryCod") VALUES
  ('1100', 'Tatra banka', 'TATRSKBX', 'SK'), ('7500', 'ČSOB', 'CEKOSKBX', 'SK'),
  ('8130', 'Citibank Europe', 'CITISKBA', 'SK'), ('3704', 'Commerzbank', 'COBADEFF', 'DE');
INSERT INTO "DSC1" ("AbsEntry", "BankCode", "Account", "IBAN", "SwiftNum", "AcctName", "Country") VALUES
  (1, '1100', '2621000001', 'SK3111000000002621000001', 'TATRSKBX', 'Dodávateľ s.r.o.', 'SK'),
  (2, '8130', '19-1000200300', 'SK6281300000191000200300', 'CITISKBA', 'Dodávateľ s.r.o.', 'SK'),
  (3, '7500', '4000500600', 'SK0575000000004000500600', 'CEKOSKBX', 'Dodávateľ s.r.o.', 'SK');
INSERT INTO "OPYM" ("PayMethCod", "Descript", "Type", "BnkDflt", "DflAccount", "Active") VALUES
  ('PM_SEPA', 'SEPA prevod', 'O', '1100', '2621000001', 'Y'),
  ('PM_CITI', 'Citibank prevod', 'O', '8130', '19-1000200300', 'Y'),
  ('PM_CSOB', 'ČSOB zahraničná platba', 'O', '7500', '4000500600', 'Y'),
  ('PM_NOFMT', 'Prevod bez formátu', 'O', '1100', '2621000001', 'Y');
INSERT INTO "PYM1" ("PymCode", "Currency") VALUES ('PM_SEPA', 'EUR'), ('PM_CITI', 'EUR'), ('PM_CSOB', 'EUR'), ('PM_NOFMT', 'EUR');

INSERT INTO "OCRD" ("CardCode", "CardName", "CardType", "AddID", "Country", "Address", "ZipCode", "City", "DflIBAN", "DflAccount", "BankCode") VALUES
  ('BA_D001', 'Alfa dodávky s.r.o.', 'S', '11223344', 'SK', 'Mlynská 12', '04001', 'Košice', 'SK8975000000000012345671', '12345671', '7500'),
  ('BA_D002', 'Beta Handel GmbH', 'S', 'DE999', 'DE', 'Hauptstraße 5', '80331', 'München', 'DE89370400440532013000', '532013000', '3704');
INSERT INTO "OCRB" ("AbsEntry", "CardCode", "BankCode", "Account", "IBAN", "SwiftNum", "AcctName", "Street", "ZipCode", "City", "Country") VALUES
  (1, 'BA_D001', '7500', '12345671', 'SK8975000000000012345671', 'CEKOSKBX', 'Alfa dodávky s.r.o.', 'Žižkova 11', '81102', 'Bratislava', 'SK'),
  (2, 'BA_D002', '3704', '532013000', 'DE89370400440532013000', 'COBADEFF', 'Beta Handel GmbH', 'Kaiserstraße 1', '60311', 'Frankfurt', 'DE');

INSERT INTO "OVPM" ("DocEntry", "DocNum", "CardCode", "CardName", "DocCurr", "DocTotal", "DocTotalFC", "DocDueDate", "PayMth", "TransId") VALUES
  (101, 5001, 'BA_D001', 'Alfa dodávky s.r.o.', 'EUR', 150.50, 0, '2025-03-10', 'PM_SEPA', 9001),
  (102, 5002, 'BA_D002', 'Beta Handel GmbH', 'EUR', 1234.00, 0, '2025-03-10', 'PM_SEPA', 9002),
  (103, 5003, 'BA_D001', 'Alfa dodávky s.r.o.', 'EUR', 99.90, 0, '2025-03-12', 'PM_CITI', 9003),
  (104, 5004, 'BA_D002', 'Beta Handel GmbH', 'EUR', 2500.00, 0, '2025-03-12', 'PM_CITI', 9004),
  (105, 5005, 'BA_D002', 'Beta Handel GmbH', 'EUR', 777.77, 0, '2025-03-14', 'PM_CSOB', 9005),
  (106, 5006, 'BA_D001', 'Alfa dodávky s.r.o.', 'EUR', 10.00, 0, '2025-03-14', 'PM_NOFMT', 9006);
INSERT INTO "JDT1" ("TransId", "Line_ID") VALUES (9001, 0), (9002, 0), (9003, 0), (9004, 0), (9005, 0), (9006, 0);

INSERT INTO "@CALLAZA_BABO1" ("Code", "Name", "U_Series", "U_DocEntry", "U_VarSym", "U_SpecSym", "U_ConsSym", "U_Avizo", "U_Pozn", "U_Charges", "U_Grouped", "U_InstP") VALUES
  ('1', '1', '1', 101, '2025001', '', '0308', '', 'Faktúra 2025001', 'SLEV', 'N', '0'),
  ('2', '2', '1', 102, '2025002', '', '0308', '', 'Rechnung 2025002', 'SLEV', 'N', '0'),
  ('3', '3', '2', 103, '2025003', '77', '0308', '', 'Faktúra 2025003', 'SHA', 'N', '0'),
  ('4', '4', '2', 104, '2025004', '', '0308', '', 'Rechnung 2025004', 'SHA', 'N', '0'),
  ('5', '5', '3', 105, '2025005', '', '', '', 'Rechnung 2025005', 'SHA', 'N', '0'),
  ('6', '6', '4', 106, '2025006', '', '', '', '', 'SLEV', 'N', '0');

INSERT INTO "@CALLAZA_BSRTT" ("Code", "Name", "U_FormType", "U_Orig", "U_TabSrc", "U_Dflt") VALUES
  ('1', 'Podľa splatnosti', 'CALLAZA_FDPLN', '"DueDate" ASC', '@CALLAZA_BABO1', 'N');
