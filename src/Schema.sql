-- The add-in's local database: the tables and columns that its code reads or writes.
CREATE TABLE Valuers (ValuerID TEXT, ValuerName TEXT);
CREATE TABLE Jobs (JobID INTEGER, ValuerID TEXT, JobName TEXT, CardNumberFormatMode TEXT, BuildMainPanel INTEGER);
CREATE TABLE ReportTemplates (ReportTemplateID INTEGER, TemplateName TEXT, IsSub INTEGER);
CREATE TABLE Scenarios (ScenarioID INTEGER, JobID INTEGER, ScenarioName TEXT);
CREATE TABLE WorksheetMetadata (ReportTemplateID TEXT, SheetName TEXT, Name TEXT, Tag TEXT);
CREATE TABLE Valuations (JobID INTEGER, ValuerID TEXT, ReportTemplateID INTEGER, ScenarioID INTEGER);
CREATE TABLE Valuations2 (JobID INTEGER);
CREATE TABLE Valuations3 (JobID INTEGER);
CREATE TABLE Valuations4 (JobID INTEGER);
CREATE TABLE Valuations5 (JobID INTEGER);
CREATE TABLE Tabs (JobID INTEGER, ID TEXT, ParentTabID TEXT, DisplayName TEXT, DisplayPosition INTEGER);
CREATE TABLE EFields (JobID INTEGER, FieldID TEXT, TableName TEXT, FieldName TEXT, KeyID TEXT, SubKeyID TEXT, TabID TEXT,
    DataType TEXT, Type TEXT, DataFormat TEXT, OptionListId TEXT, RowID_SqEv INTEGER, KeyMapping TEXT, Editable INTEGER,
    HasFormula INTEGER, InWordsFieldID TEXT, Value TEXT, _Record_Action TEXT, ShowMan INTEGER, ShowWoman INTEGER,
    ShowOne INTEGER, ShowNumberOne INTEGER, ShowSubjct INTEGER, ChkCertNoNum INTEGER, ValueFormat TEXT, NYRFieldID TEXT,
    ChineseFirstWord TEXT, ChineseSecondWord TEXT, ChineseThirdWord TEXT, AreaType TEXT, AreaAssID TEXT,
    SalesCaptureID TEXT, _Column TEXT, LeaseCaptureID TEXT, DepCostID TEXT, SubjectPropertyID TEXT, ShareValue TEXT,
    MaxLength TEXT, Prompt TEXT);
CREATE TABLE Lookups (OptionListId TEXT, Value TEXT);
CREATE TABLE LeaseCapture (LeaseCaptureID TEXT, JobID INTEGER, _Record_Action TEXT);
CREATE TABLE TblSalesCapture (SalesCaptureID TEXT, JobID INTEGER, Address TEXT, Price TEXT, _Record_Action TEXT);
