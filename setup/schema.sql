-- The schema of the back end's database (MariaDB): every table the code reads or writes, plain columns
-- named as the code names them. Loaded by setup/setup.sh; tables are created when missing.

-- System parameters (XBackup: ProductVersion of each backup; exported by DataImportOut)
create table if not exists T_Base_SysPara (
  ParaName varchar(100) not null primary key,
  ParaValue varchar(255),
  UpdateTime datetime,
  Enabled tinyint(1)
);
insert ignore into T_Base_SysPara (ParaName, ParaValue, UpdateTime, Enabled) values ('ProductVersion', '5.0.1', '2026-01-01 08:00:00', 1);

-- Message processing: tables of the mapping files (TORVEVIAAppComponentsDownloadProcess/mappings),
-- of Processor.cs and of the business rules (TORVEVIABusinessRule/ORMapping.xml)

-- HS codes, units and the CIQ-to-HS table (looked up for enterprise products)
create table if not exists T_Base_HSCode (
  HSCode varchar(20) not null primary key,
  HSCName varchar(255),
  StdUnitDode varchar(20)
);
create table if not exists T_Base_StdUnit (
  StdUnitCode varchar(20) not null primary key,
  StdUnitCName varchar(100),
  StdUnitType varchar(10)
);
create table if not exists T_Base_CIQVSHS (
  CIQCode varchar(50) not null,
  HSCode varchar(20) not null,
  primary key (CIQCode, HSCode)
);

-- Enterprises (EnterpriseInfo;4)
create table if not exists T_Base_Enterprise (
  EnterpriseCode varchar(50) not null primary key,
  EnterpriseName varchar(255),
  Address varchar(255)
);

-- Enterprise products, their sub items and supervision properties
create table if not exists T_Base_EntProduct (
  EntProductId varchar(50) not null primary key,
  EnterpriseCode varchar(50),
  ProductCiqCode varchar(50),
  ProductHSCode varchar(20),
  ProductName varchar(255),
  HSUnitQuantityID varchar(20),
  HSUnitQuantityName varchar(100),
  HSUnitWeightID varchar(20),
  HSUnitWeightName varchar(100),
  CountByQuantity tinyint(1),
  RatioToHSUnitQuantity double,
  RatioToHSUnitWeight double,
  EntUnitQuantityName varchar(100),
  EntUnitWeightName varchar(100),
  DelFlag int
);
create table if not exists T_Base_EntProductSub (
  EntProductSubId varchar(50) not null primary key,
  EnterpriseCode varchar(50),
  ProductCiqCode varchar(50),
  ProdName varchar(255),
  ProdModel varchar(255)
);
create table if not exists T_Base_EntProductSuperviseInfo (
  EnterpriseCode varchar(50) not null,
  ProductCiqCode varchar(50) not null,
  ExmporMonitorFlag int,
  primary key (EnterpriseCode, ProductCiqCode)
);

-- Control forms the CIQ sends (CtrlForm;4) and the enterprise's copies
create table if not exists T_CIQ_CtrlItemForm (
  CtrlItemFormCode varchar(50) not null primary key,
  CtrlItemFormName varchar(255),
  EnterpriseCode varchar(50),
  ProductCiqCode varchar(50),
  ReceiveDate datetime,
  AbolishTime datetime,
  IsValid tinyint(1) default 1
);
create table if not exists T_MM_EntCtrlItemForm (
  EnterpriseCode varchar(50) not null,
  CtrlItemFormCode varchar(50) not null,
  CtrlItemFormName varchar(255),
  ProductCiqCode varchar(50),
  ReceiveDate datetime,
  AbolishTime datetime,
  IsValid tinyint(1) default 1,
  primary key (EnterpriseCode, CtrlItemFormCode)
);

-- Production record forms (RecordEntForm;4)
create table if not exists T_MM_RecordEntForm (
  EnterpriseCode varchar(50) not null,
  DocID varchar(50) not null,
  DocName varchar(255),
  ProductBatchID varchar(50),
  primary key (EnterpriseCode, DocID)
);

-- Product batches, their reform notices and storage adjustments
create table if not exists T_P_ProductBatch (
  EnterpriseCode varchar(50) not null,
  ProductBatchID varchar(50) not null,
  EntProductId varchar(50),
  AudiFlag int default -1,
  StorageAmount decimal(18,4) default 0,
  PassedAmount decimal(18,4) default 0,
  HSPassedAmount decimal(18,4) default 0,
  primary key (EnterpriseCode, ProductBatchID)
);
create table if not exists T_P_ReformNotice (
  EnterpriseCode varchar(50) not null,
  NoticeNo varchar(50) not null,
  ProductBatchID varchar(50),
  ReformContent varchar(1000),
  NoticeDate datetime,
  primary key (EnterpriseCode, NoticeNo)
);
create table if not exists T_P_StorageAdjust (
  StorageAdjustID int not null auto_increment primary key,
  EnterpriseCode varchar(50),
  ProductBatchID varchar(50),
  ExportComposeBatchID varchar(50),
  OperateTime datetime,
  OtherOutputReason varchar(255),
  CIQPassedQuantity decimal(18,4),
  PreStorage decimal(18,4),
  NewStorage decimal(18,4)
);

-- Composed batches, their details and declare pass notices
create table if not exists T_P_ComposeBatch (
  EnterpriseCode varchar(50) not null,
  ComposeBatchID varchar(50) not null,
  Status int default 0,
  ReceivedStatus int default 0,
  primary key (EnterpriseCode, ComposeBatchID)
);
create table if not exists T_P_ComposeBatchDetail (
  EnterpriseCode varchar(50) not null,
  ComposeBatchID varchar(50) not null,
  ComposeNO varchar(60) not null,
  Status int default 0,
  ReDeclareNo varchar(50),
  ReComposeReason varchar(255),
  ReComposeTime datetime,
  ReComposeUser varchar(50),
  primary key (EnterpriseCode, ComposeBatchID, ComposeNO)
);
create table if not exists T_P_DeclarePass (
  EnterpriseCode varchar(50) not null,
  DeclareNo varchar(50) not null,
  ComposeBatchID varchar(50),
  ReceiveDate datetime,
  primary key (EnterpriseCode, DeclareNo)
);
