-- Stand-in for the ERP host's company database on PostgreSQL (not part of the product): the host's
-- own tables that the code reads, with only the columns it reads (the SQL sources, the library's
-- string-built SQL, the XML generator's table catalogue). Run in the company schema (setup.sh sets
-- the search_path). Names are quoted: the HANA SQL of the code quotes them.

-- company, company addresses
CREATE TABLE "OADM" ("CompnyName" VARCHAR(100), "CompnyAddr" VARCHAR(254), "PrintHeadr" VARCHAR(100), "Country" VARCHAR(3),
  "TaxIdNum" VARCHAR(32), "TaxIdNum2" VARCHAR(32), "TaxIdNum3" VARCHAR(32), "FreeZoneNo" VARCHAR(32), "DdctOffice" VARCHAR(254),
  "MainCurncy" VARCHAR(3), "SysCurrncy" VARCHAR(3), "DflBnkCode" VARCHAR(30), "DflBnkAcct" VARCHAR(50), "DflIBAN" VARCHAR(50),
  "Phone1" VARCHAR(20), "E_Mail" VARCHAR(100), "IntrntAdrs" VARCHAR(100), "GlblLocNum" VARCHAR(50), "DfltWhs" VARCHAR(8));
CREATE TABLE "ADM1" ("Code" INTEGER, "Street" VARCHAR(100), "StreetNo" VARCHAR(100), "Block" VARCHAR(100), "Building" VARCHAR(100),
  "City" VARCHAR(100), "ZipCode" VARCHAR(20), "County" VARCHAR(100), "Country" VARCHAR(3), "IntrntAdrs" VARCHAR(100),
  "GlblLocNum" VARCHAR(50));
CREATE TABLE "ADM2" ("Code" INTEGER, "BankCode" VARCHAR(30), "AcctNum" VARCHAR(50), "IBAN" VARCHAR(50));
CREATE TABLE "OADP" ("AttachPath" VARCHAR(254), "ExcelPath" VARCHAR(254), "WordPath" VARCHAR(254));

-- business partners, addresses, contacts
CREATE TABLE "OCRD" ("CardCode" VARCHAR(15) PRIMARY KEY, "CardName" VARCHAR(100), "CardType" VARCHAR(1), "GroupCode" INTEGER,
  "LicTradNum" VARCHAR(32), "VatIdUnCmp" VARCHAR(32), "AddID" VARCHAR(64), "Country" VARCHAR(3), "Currency" VARCHAR(3),
  "validFor" VARCHAR(1) DEFAULT 'Y', "frozenFor" VARCHAR(1) DEFAULT 'N', "GroupNum" INTEGER, "PymCode" VARCHAR(15),
  "DflIBAN" VARCHAR(50), "DflAccount" VARCHAR(50), "BankCode" VARCHAR(30), "BillToDef" VARCHAR(50), "ShipToDef" VARCHAR(50),
  "Address" VARCHAR(254), "ZipCode" VARCHAR(20), "City" VARCHAR(100), "MailAddres" VARCHAR(254), "MailZipCod" VARCHAR(20),
  "MailCity" VARCHAR(100), "Phone1" VARCHAR(20), "E_Mail" VARCHAR(100), "CntctPrsn" VARCHAR(90), "Notes" VARCHAR(100),
  "U_CALLAZA_FKUMUL" VARCHAR(1), "U_CALLAZA_ENDP" VARCHAR(100));
CREATE TABLE "CRD1" ("CardCode" VARCHAR(15), "Address" VARCHAR(50), "AdresType" VARCHAR(1), "LineNum" INTEGER,
  "Street" VARCHAR(100), "StreetNo" VARCHAR(100), "Block" VARCHAR(100), "Building" VARCHAR(100), "ZipCode" VARCHAR(20),
  "City" VARCHAR(100), "County" VARCHAR(100), "Country" VARCHAR(3), "State" VARCHAR(3), "GlblLocNum" VARCHAR(50),
  "Address2" VARCHAR(50), "Address3" VARCHAR(50), "TaxCode" VARCHAR(8));
CREATE TABLE "OCPR" ("CntctCode" INTEGER, "CardCode" VARCHAR(15), "Name" VARCHAR(50), "FirstName" VARCHAR(50),
  "LastName" VARCHAR(50), "Tel1" VARCHAR(20), "Cellolar" VARCHAR(50), "E_MailL" VARCHAR(100));
CREATE TABLE "OCTG" ("GroupNum" INTEGER, "PymntGroup" VARCHAR(100), "ExtraDays" INTEGER, "ExtraMonth" INTEGER);
CREATE TABLE "CTG1" ("CTGCode" INTEGER, "IntsNo" INTEGER, "InstPrcnt" NUMERIC(19,6), "InstDays" INTEGER);
CREATE TABLE "OPYM" ("PayMethCod" VARCHAR(15), "Descript" VARCHAR(100), "Type" VARCHAR(1), "BnkDflt" VARCHAR(30),
  "DflAccount" VARCHAR(50), "DflIBAN" VARCHAR(50), "DflSwift" VARCHAR(50), "Active" VARCHAR(1));
CREATE TABLE "PYM1" ("PymCode" VARCHAR(15), "Currency" VARCHAR(3));
CREATE TABLE "DSC1" ("AbsEntry" INTEGER, "BankCode" VARCHAR(30), "Account" VARCHAR(50), "IBAN" VARCHAR(50),
  "SwiftNum" VARCHAR(50), "Branch" VARCHAR(50), "AcctName" VARCHAR(250), "Country" VARCHAR(3));
CREATE TABLE "ODSC" ("BankCode" VARCHAR(30), "BankName" VARCHAR(250), "SwiftNum" VARCHAR(50), "CountryCod" VARCHAR(3));
CREATE TABLE "OCRN" ("CurrCode" VARCHAR(3), "CurrName" VARCHAR(20), "ISOCurrCod" VARCHAR(3));
CREATE TABLE "OSLP" ("SlpCode" INTEGER, "SlpName" VARCHAR(155), "Email" VARCHAR(100));
CREATE TABLE "OHEM" ("empID" INTEGER, "firstName" VARCHAR(50), "lastName" VARCHAR(50), "email" VARCHAR(100), "officeTel" VARCHAR(20));
CREATE TABLE "NNM1" ("ObjectCode" VARCHAR(20), "Series" INTEGER, "SeriesName" VARCHAR(8), "BeginStr" VARCHAR(20), "EndStr" VARCHAR(20));
CREATE TABLE "OUNCL" ("AbsEntry" INTEGER, "Code" VARCHAR(20), "Descr" VARCHAR(100));

-- VAT groups
CREATE TABLE "OVTG" ("Code" VARCHAR(8), "Name" VARCHAR(100), "Rate" NUMERIC(19,6), "Category" VARCHAR(1), "IsEC" VARCHAR(1),
  "Inactive" VARCHAR(1), "EffecDate" TIMESTAMP, "U_CALLAZA_KAT" VARCHAR(2), "U_CALLAZA_DOVOD" VARCHAR(254));
CREATE TABLE "VTG1" ("Code" VARCHAR(8), "EfctFrom" TIMESTAMP, "Rate" NUMERIC(19,6));
CREATE TABLE "OTAX" ("AbsEntry" INTEGER, "SrcObjType" VARCHAR(20), "SrcObjAbs" INTEGER);
CREATE TABLE "TAX1" ("AbsEntry" INTEGER, "LineSeq" INTEGER, "StaCode" VARCHAR(8), "TaxRate" NUMERIC(19,6), "TaxSum" NUMERIC(19,6),
  "BaseSum" NUMERIC(19,6));

-- attachments
CREATE TABLE "OATC" ("AbsEntry" INTEGER);
CREATE TABLE "ATC1" ("AbsEntry" INTEGER, "Line" INTEGER, "srcPath" VARCHAR(254), "trgtPath" VARCHAR(254), "FileName" VARCHAR(254),
  "FileExt" VARCHAR(8), "Date" TIMESTAMP, "CopyToTrgt" VARCHAR(1));

-- electronic communication (EDS): settings, actions, logs, file formats
CREATE TABLE "ECM1" ("Code" VARCHAR(20), "EDSExportBasePath" VARCHAR(254));
-- ECM2/ECM3 under the ERP's own column names, as the DI API stand-in (stubs/SAPbobsCOM/di_api_tables.sql)
-- writes them: ECM2."Code" is the protocol, ActType the action type number, ECM3 holds LogMessage,
-- LogData and the export format (ExportFmt).
CREATE TABLE "ECM2" ("AbsEntry" INTEGER PRIMARY KEY, "Code" VARCHAR(20), "ActType" INTEGER, "ActStatus" VARCHAR(1),
  "SrcObjType" VARCHAR(20), "SrcObjAbs" INTEGER, "Message" VARCHAR(254), "ObjectID" VARCHAR(100), "AssignedID" VARCHAR(100),
  "GenType" VARCHAR(1), "IsRemoved" VARCHAR(1), "IsCanceled" VARCHAR(1), "Environment" INTEGER, "BPLId" INTEGER,
  "BatchLine" INTEGER, "PeriodNum" INTEGER, "PeriodYear" INTEGER, "EDocNum" VARCHAR(100));
CREATE TABLE "ECM3" ("AbsEntry" INTEGER, "LogNum" INTEGER, "LogType" VARCHAR(1), "LogMessage" TEXT, "LogData" TEXT,
  "LogOpDate" TIMESTAMP, "LogOpTS" INTEGER, "ExportFile" VARCHAR(254), "ExportFmt" INTEGER, PRIMARY KEY ("AbsEntry", "LogNum"));
CREATE TABLE "OFRM" ("AbsEntry" INTEGER, "Name" VARCHAR(100), "FrmatType" VARCHAR(1), "Version" VARCHAR(20), "Hash" VARCHAR(100),
  "FileContnt" BYTEA);

-- documents: header O<p>, lines <p>1, address <p>12 for every document kind the code names
DO $$
DECLARE p TEXT;
BEGIN
  FOREACH p IN ARRAY ARRAY['INV','RIN','DPI','CSI','CSV','PCH','RPC','CPI','CPV','DPO','DRF','DLN','RDN','RDR','PDN','RPD','POR','QUT','PRQ'] LOOP
    EXECUTE format('CREATE TABLE %I ("DocEntry" INTEGER PRIMARY KEY, "DocNum" INTEGER, "ObjType" VARCHAR(20), "DocType" VARCHAR(1),
      "CANCELED" VARCHAR(1) DEFAULT ''N'', "DocStatus" VARCHAR(1) DEFAULT ''O'', "Series" INTEGER, "CardCode" VARCHAR(15),
      "CardName" VARCHAR(100), "DocDate" TIMESTAMP, "DocDueDate" TIMESTAMP, "TaxDate" TIMESTAMP, "VatDate" TIMESTAMP,
      "DocTotal" NUMERIC(19,6), "DocTotalFC" NUMERIC(19,6), "VatSum" NUMERIC(19,6), "DiscSum" NUMERIC(19,6), "DocCur" VARCHAR(3),
      "DocRate" NUMERIC(19,6), "NumAtCard" VARCHAR(100), "Comments" VARCHAR(254), "JrnlMemo" VARCHAR(50), "AtcEntry" INTEGER,
      "GroupNum" INTEGER, "PeyMethod" VARCHAR(15), "SlpCode" INTEGER, "OwnerCode" INTEGER, "CntctCode" INTEGER,
      "ShipToCode" VARCHAR(50), "PayToCode" VARCHAR(50), "Address" VARCHAR(254), "Address2" VARCHAR(254), "BankCode" VARCHAR(30),
      "BnkAccount" VARCHAR(50), "LicTradNum" VARCHAR(32), "FolioNum" INTEGER, "FolioPref" VARCHAR(4), "ReqType" INTEGER,
      "isIns" VARCHAR(1) DEFAULT ''N'', "draftKey" INTEGER, "DpmType" VARCHAR(1), "DpmAmnt" NUMERIC(19,6), "PaidToDate" NUMERIC(19,6), "EDocNum" VARCHAR(100),
      "U_CALLAZA_FKUMUL" VARCHAR(1))', 'O' || p);
    EXECUTE format('CREATE TABLE %I ("DocEntry" INTEGER, "LineNum" INTEGER, "VisOrder" INTEGER, "ObjType" VARCHAR(20),
      "ItemCode" VARCHAR(50), "Dscription" VARCHAR(200), "Quantity" NUMERIC(19,6), "Price" NUMERIC(19,6),
      "PriceBefDi" NUMERIC(19,6), "DiscPrcnt" NUMERIC(19,6), "LineTotal" NUMERIC(19,6), "TotalFrgn" NUMERIC(19,6),
      "VatGroup" VARCHAR(8), "VatPrcnt" NUMERIC(19,6), "VatSum" NUMERIC(19,6), "GTotal" NUMERIC(19,6), "Currency" VARCHAR(3),
      "unitMsr" VARCHAR(100), "UomCode" VARCHAR(20), "NumPerMsr" NUMERIC(19,6), "AcctCode" VARCHAR(15), "OcrCode" VARCHAR(8),
      "WhsCode" VARCHAR(8), "BaseType" INTEGER, "BaseEntry" INTEGER, "BaseLine" INTEGER, "TaxCode" VARCHAR(8),
      "CodeBars" VARCHAR(254), "SubCatNum" VARCHAR(50), "FreeTxt" VARCHAR(100), "CommClass" INTEGER, "LineStatus" VARCHAR(1),
      "U_CALLAZA_FPOZN" VARCHAR(254))', p || '1');
    EXECUTE format('CREATE TABLE %I ("DocEntry" INTEGER, "StreetS" VARCHAR(100), "BlockS" VARCHAR(100), "CityS" VARCHAR(100),
      "ZipCodeS" VARCHAR(20), "CountryS" VARCHAR(3), "StreetB" VARCHAR(100), "BlockB" VARCHAR(100), "CityB" VARCHAR(100),
      "ZipCodeB" VARCHAR(20), "CountryB" VARCHAR(3), "GlbLocNumS" VARCHAR(50), "GlbLocNumB" VARCHAR(50))', p || '12');
  END LOOP;
END $$;

-- items and warehouses
CREATE TABLE "OITM" ("ItemCode" VARCHAR(50) PRIMARY KEY, "ItemName" VARCHAR(200), "CodeBars" VARCHAR(254), "InvntItem" VARCHAR(1),
  "SellItem" VARCHAR(1), "PrchseItem" VARCHAR(1), "BuyUnitMsr" VARCHAR(100), "InvntryUom" VARCHAR(100), "DfltWH" VARCHAR(8),
  "VatGroupPu" VARCHAR(8), "validFor" VARCHAR(1) DEFAULT 'Y', "frozenFor" VARCHAR(1) DEFAULT 'N');
CREATE TABLE "OITW" ("ItemCode" VARCHAR(50), "WhsCode" VARCHAR(8), "OnHand" NUMERIC(19,6));
CREATE TABLE "OWHS" ("WhsCode" VARCHAR(8), "WhsName" VARCHAR(100), "Inactive" VARCHAR(1));
CREATE TABLE "OSCN" ("ItemCode" VARCHAR(50), "CardCode" VARCHAR(15), "Substitute" VARCHAR(50));
