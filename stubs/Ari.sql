-- STAND-IN for the accounting program's Access database {ServerPath}\{Company}\{Year}\Ari1.mdb:
-- the tables and columns that the project's SQL, attributes and the SyveRix stand-in name, typed as
-- the code reads them (INT -> Int32, TINYINT -> Byte, DOUBLE -> Double, DATETIME -> DateTime).
CREATE TABLE Card (CardNumber DOUBLE, CardName TEXT, street TEXT, City TEXT, Mikud TEXT, Tel1 TEXT, SugID TEXT);
CREATE TABLE ShivukIndex (CardNumber TEXT, CardName TEXT, Loazi TEXT, LongName TEXT, BarcodeX TEXT, KvuAm INT,
  Group2 INT, Group3 INT, Group4 INT, Mida TEXT, BuyCash DOUBLE, SelCash DOUBLE, WareHouse INT, Remark TEXT,
  WarePos TEXT, IdkunMlay TEXT, MaamPatur TINYINT, NotActive TINYINT, RegDateTime DATETIME, RootParit TEXT, MatNumber INT);
CREATE TABLE ShivukTree (RootCardNumber TEXT, CardNumber TEXT, Amount DOUBLE);
CREATE TABLE ShivukIndexAddFld (CardNumber TEXT, Field1 TEXT, Field2 TEXT);
CREATE TABLE ShivukWareHouse (CardNumber INT, CardName TEXT);
CREATE TABLE ShivukGroupParit (CardNumber INT, CardName TEXT);
CREATE TABLE ShivukGroup2 (GroupNo INT, GroupName TEXT);
CREATE TABLE ShivukGroup3 (GroupNo INT, GroupName TEXT);
CREATE TABLE ShivukGroup4 (GroupNo INT, GroupName TEXT);
CREATE TABLE MehironParit (MehironNumber INT, CardNumber TEXT, Cash DOUBLE);
CREATE TABLE Mehiron (LakNumber DOUBLE, CardNumber TEXT, MakatLak TEXT, LakName TEXT, AhuzLak DOUBLE, MheirLak DOUBLE,
  MatNo INT, RegDateTime DATETIME);
CREATE TABLE MadadList (CardNumber INT, CardName TEXT);
CREATE TABLE OldIndexCash (CardNumber TEXT, BuyCash DOUBLE, Hanaha DOUBLE, SelCash DOUBLE, UserName TEXT,
  ChangeTime TEXT, ChangeDate TEXT, Reason TEXT, Flag INT);
CREATE TABLE ScanTable (CardNumber TEXT, PicNumber INT, ExtensionNameX TEXT);
CREATE TABLE Maam (MaamAhuz DOUBLE);
CREATE TABLE Bank (BankNumber INT, BankName TEXT);
CREATE TABLE CreditList (CreditNumber INT, CreditName TEXT);
CREATE TABLE CreditDay (CreditNumber INT, FirstDay INT, EndDay INT, CreditDay INT, CurMonth TINYINT);
CREATE TABLE HgdarotMismah (MismahID TEXT, MismahIDNumber INT, SidraNumber TEXT, SugHan INT, SugMlay INT,
  FormatDisplay TINYINT, FormatCash TINYINT, DocFormat TINYINT, RoundSumDoc TINYINT);
CREATE TABLE MainMismah (MismahNumber DOUBLE, MismahType TEXT, MismahIDNumber INT, Year INT, YearNo INT,
  MismahDate DATETIME, LakouahCod DOUBLE, LakouahName TEXT, Street TEXT, City TEXT, Mikud TEXT, Tel TEXT,
  MaamAhuz DOUBLE, HanahaSchum DOUBLE, TotalLifneyMaam DOUBLE, TotalMaam DOUBLE, TotalMismah DOUBLE, Remark TEXT,
  Agent INT, WareHouse INT, MismahLocked TEXT, MefikName TEXT, CancelMismah INT, StatusMismah INT, IdentityCard TEXT);
CREATE TABLE ShivukMismah (MismahNumber DOUBLE, MismahType TEXT, MismahIDNumber INT, YearNo INT, ShuraNumber INT,
  ParitNumber TEXT, ParitName TEXT, Amount DOUBLE, Cash DOUBLE, HanahaAhuz DOUBLE, TotalShura DOUBLE, WareHouse INT,
  HanNumber TEXT, Transfer INT, Amount2 DOUBLE, StatusMismah INT, KamutView TEXT, MatTotalLine DOUBLE,
  BFMismahNumber DOUBLE, BFMismahType TEXT, BFYearNo INT, MlayIdkun INT, SugMlay INT);
CREATE TABLE MismahAddFld (MismahType TEXT, YearNo INT, MismahNumber DOUBLE, ShuraNumber INT, FieldType INT,
  FieldNo INT, FieldValue TEXT);
CREATE TABLE ShekINF (MismahSug INT, MismahType TEXT, YearNo INT, MismahNumber DOUBLE, ShuraNumber INT,
  ShuraType TEXT, ShekNumber DOUBLE, DateChk DATETIME, BankName TEXT, Account TEXT, Branch INT, Schum DOUBLE, SumType TEXT);
CREATE TABLE UP_ShivukMismah (MismahNumber DOUBLE, MismahType TEXT, YearNo INT, ShuraNumber INT, Amount DOUBLE,
  TotalShura DOUBLE, Amount2 DOUBLE, Transfer INT, StatusMismah INT, KamutView TEXT, MatTotalLine DOUBLE);
CREATE TABLE UP_MainMismah (MismahNumber DOUBLE, MismahType TEXT, YearNo INT, MismahLocked TEXT, StatusMismah INT);
CREATE TABLE MismahLog (MismahNumber DOUBLE, MismahType TEXT, YearNo INT, ToMismahNumber DOUBLE, ToMismahType TEXT,
  ToYearNo INT, LogDate TEXT);
-- The document types: SugHan > 1 posts to the accounts, SugMlay 2 takes stock out, 3 brings it in.
INSERT INTO HgdarotMismah VALUES ('הזמנה', 100, 'S01', 0, 0, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('תעודת משלוח', 200, 'S01', 0, 2, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('תעודת משלוח סוכן', 205, 'S01', 0, 3, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('תעודת החזרה', 210, 'S01', 0, 3, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('חשבונית עסקה', 300, 'S01', 2, 0, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('חשבונית אשראי', 305, 'S01', 2, 2, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('חשבונית מס ריכוז', 310, 'S01', 2, 0, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('חשבונית מס/קבלה', 320, 'S01', 2, 2, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('חשבונית מס זיכוי', 330, 'S01', 2, 3, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('קבלה', 400, 'S01', 2, 0, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('הזמנת רכש מספק', 500, 'S01', 0, 0, 1, 1, 0, 1);
INSERT INTO HgdarotMismah VALUES ('הצעת מחיר', 1010, 'S01', 0, 0, 1, 1, 0, 1);
