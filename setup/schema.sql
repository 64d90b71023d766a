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
