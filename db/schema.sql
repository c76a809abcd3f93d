-- Tables the program reads and writes, with only the columns it uses.

-- Fee tables (PakingVideo_ParkingCharge, RALNONO_Parking tc_* used by it), only the columns the code uses.

-- 场内车辆（入场记录）
CREATE TABLE IF NOT EXISTS tc_usercrdtm_in (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  Crdtm DATETIME NOT NULL,
  Serial VARCHAR(64) NULL,
  UserName VARCHAR(64) NULL,
  ChannelID INT NOT NULL DEFAULT 0,
  ParkingLotID INT NOT NULL DEFAULT 0,
  ChargeRuleID INT NOT NULL DEFAULT 0,
  ImagePath VARCHAR(255) NULL,
  KEY ix_usercrdtm_in_CarCode (CarCode),
  KEY ix_usercrdtm_in_Serial (Serial)
) DEFAULT CHARSET=utf8mb4;

-- 进出场记录（IsOut 0 入场，1 出场）
CREATE TABLE IF NOT EXISTS tc_usercrdtm (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  Crdtm DATETIME NOT NULL,
  IsOut INT NOT NULL DEFAULT 0,
  Serial VARCHAR(64) NULL,
  UserName VARCHAR(64) NULL,
  ChannelID INT NOT NULL DEFAULT 0,
  ParkingLotID INT NOT NULL DEFAULT 0,
  ChargeRuleID INT NOT NULL DEFAULT 0,
  KEY ix_usercrdtm_CarCode (CarCode)
) DEFAULT CHARSET=utf8mb4;

-- 收费规则：免费分钟；首段分钟+金额；之后每段分钟+金额；每 24 小时封顶（0 不封顶）
CREATE TABLE IF NOT EXISTS tc_chargerule (
  ChargeRuleID INT NOT NULL PRIMARY KEY,
  RuleName VARCHAR(64) NULL,
  FreeMinutes INT NOT NULL DEFAULT 0,
  FirstMinutes INT NOT NULL DEFAULT 0,
  FirstMoney DECIMAL(10,2) NOT NULL DEFAULT 0,
  UnitMinutes INT NOT NULL DEFAULT 0,
  UnitMoney DECIMAL(10,2) NOT NULL DEFAULT 0,
  DayMaxMoney DECIMAL(10,2) NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

-- 收费记录
CREATE TABLE IF NOT EXISTS tc_chargerecordinfo (
  RecordId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  Serial VARCHAR(64) NULL,
  InTime DATETIME NOT NULL,
  ChargeDate DATETIME NOT NULL,
  CardType INT NOT NULL DEFAULT 0,
  ChargeType INT NOT NULL DEFAULT 0,
  ChargeSource VARCHAR(16) NULL,
  ReceivableAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  RealChargeAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  ReductionAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  ReductionName VARCHAR(255) NULL,
  ChangeAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  NotChangeAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  OperatorID INT NOT NULL DEFAULT 0,
  ChannelID INT NOT NULL DEFAULT 0,
  ParkingLotID INT NOT NULL DEFAULT 0,
  ChargeRuleID INT NOT NULL DEFAULT 0,
  StopTime VARCHAR(64) NULL,
  PayNo VARCHAR(64) NULL,
  DeviceId INT NOT NULL DEFAULT 0,
  PayRecordId INT NOT NULL DEFAULT 0,
  InvoiceStatus INT NOT NULL DEFAULT 0,
  InvoiceType INT NOT NULL DEFAULT 0,
  LastOutTime DATETIME NULL,
  KEY ix_chargerecordinfo_CarCode (CarCode, InTime)
) DEFAULT CHARSET=utf8mb4;

-- 长期用户
CREATE TABLE IF NOT EXISTS tc_userinfo (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  ChargeRuleID INT NOT NULL DEFAULT 0,
  UserName VARCHAR(64) NULL,
  BeginDate DATETIME NULL,
  EndDate DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 系统报警
CREATE TABLE IF NOT EXISTS tc_systemalarm (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ChannleID INT NOT NULL DEFAULT 0,
  StationNo VARCHAR(32) NULL,
  AlarmType INT NOT NULL DEFAULT 0,
  AlarmDesc VARCHAR(255) NULL,
  AlarmDate DATETIME NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- Operators, stations, channels and cameras, car-park info, upload queues and other records.
-- Only the columns the code reads or writes; column names = Model property names.

CREATE TABLE IF NOT EXISTS pb_operator (
  OperatorID INT NOT NULL PRIMARY KEY,
  Password VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS pb_station (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  StationNo VARCHAR(20) NOT NULL,
  StationName VARCHAR(50) NOT NULL DEFAULT '',
  StationType VARCHAR(2) NOT NULL DEFAULT '',
  ChannelID INT NOT NULL DEFAULT 0,
  RunState VARCHAR(2) NOT NULL DEFAULT '0',
  KEY idx_pb_station_StationNo (StationNo)
);

CREATE TABLE IF NOT EXISTS tc_mobileinfo (
  MainInfo VARCHAR(255) NOT NULL DEFAULT '',
  ChargeInfo VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS tc_chargemachineopendoorrecords (
  OPenType INT NOT NULL,
  Description VARCHAR(50),
  Serial VARCHAR(20),
  OpenDate DATETIME NOT NULL,
  StationNo INT NOT NULL
);

CREATE TABLE IF NOT EXISTS tc_channel (
  ChannelID INT NOT NULL PRIMARY KEY,
  CameraID INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_recognitioncamera (
  CameraID INT NOT NULL PRIMARY KEY,
  CameraBrandType INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_parkinglotinfo (
  RecordId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ParentId INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_cartriggerrecords (
  ChannelID INT NOT NULL,
  CarCode VARCHAR(20),
  CarImage VARCHAR(255),
  TriggerDate DATETIME,
  KEY idx_tc_cartriggerrecords_ChannelID (ChannelID)
);

CREATE TABLE IF NOT EXISTS tc_upload_httprequest (
  RecordID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Url VARCHAR(500),
  Headers TEXT,
  ContentType VARCHAR(100),
  Data MEDIUMTEXT,
  AddDate DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS tc_electronicinvoice (
  BusinessId INT NOT NULL,
  CarCode VARCHAR(20),
  Crdtm DATETIME,
  InvoiceStatus INT NOT NULL DEFAULT 0,
  InvoiceType INT NOT NULL DEFAULT 0,
  IsUpLoad TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_flashcardchargeinfo (
  CarCode VARCHAR(20),
  InTm DATETIME,
  ShopCode VARCHAR(30),
  StationNo VARCHAR(20),
  PayCode VARCHAR(30),
  BankCode VARCHAR(40),
  PayType VARCHAR(10),
  BatchCode VARCHAR(20),
  ChargeDate DATETIME,
  ChargeMount DECIMAL(26,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_notuploadimagerecords (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `InOut` INT NOT NULL,
  InOutRecordID INT,
  ImgName VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS tc_notuploadshinoutrecords (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SerialData MEDIUMTEXT,
  Command VARCHAR(10),
  AddDate DATETIME NOT NULL,
  Flag INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tc_notuploadinoutrecords (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ParkingID VARCHAR(50),
  InOutRecordID INT NOT NULL,
  InOutTime DATETIME NOT NULL,
  licensePlateNumber VARCHAR(20),
  ImgName VARCHAR(255),
  `InOut` INT NOT NULL
);

CREATE TABLE IF NOT EXISTS tc_notuploadcorrectcarcode (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ParkingID VARCHAR(50),
  InOutRecordID INT NOT NULL,
  InTime DATETIME NOT NULL,
  licensePlateNumber VARCHAR(20)
);

-- Find-my-car records and areas, discount types, discount rules,
-- discount records (bar-code lookup only) and the cross-window discount lock.
-- Only the columns the code reads or writes; column names = Model property names.

-- 车行区
CREATE TABLE IF NOT EXISTS Area (
  AreaID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AreaName VARCHAR(50) NOT NULL DEFAULT '',
  ModelName VARCHAR(10) NOT NULL DEFAULT '0'
) DEFAULT CHARSET=utf8mb4;

-- 车行区节点（站点）；RecordId = 终端/车场编号
CREATE TABLE IF NOT EXISTS AreaNode (
  RecordId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AreaID INT NULL,
  PositionX DOUBLE NOT NULL DEFAULT 0,
  PositionY DOUBLE NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

-- 视频识别区域车场记录
CREATE TABLE IF NOT EXISTS AreaVideoRecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LicensePlateNumber VARCHAR(20) NOT NULL DEFAULT '',
  InTime DATETIME NOT NULL,
  AreaName VARCHAR(50) NOT NULL DEFAULT '',
  ImgName VARCHAR(255) NOT NULL DEFAULT '',
  NodeId INT NOT NULL DEFAULT 0,
  KEY ix_plate (LicensePlateNumber)
) DEFAULT CHARSET=utf8mb4;

-- 泊车机入场记录
CREATE TABLE IF NOT EXISTS TerminalStopSignRecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  StopSignNumber VARCHAR(64) NOT NULL DEFAULT '',
  InTime DATETIME NOT NULL,
  AreaName VARCHAR(50) NOT NULL DEFAULT '',
  NodeID INT NOT NULL DEFAULT 0,
  KEY ix_sign (StopSignNumber)
) DEFAULT CHARSET=utf8mb4;

-- 视频相机（车位相机）记录
CREATE TABLE IF NOT EXISTS CameraRecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LicensePlateNumber VARCHAR(20) NOT NULL DEFAULT '',
  InTime DATETIME NOT NULL,
  AreaName VARCHAR(50) NOT NULL DEFAULT '',
  ImgName VARCHAR(255) NOT NULL DEFAULT '',
  NodeID INT NOT NULL DEFAULT 0,
  ParkingNo VARCHAR(20) NOT NULL DEFAULT '',
  KEY ix_plate (LicensePlateNumber)
) DEFAULT CHARSET=utf8mb4;

-- 减免方式
CREATE TABLE IF NOT EXISTS tc_Charge_JM (
  JMTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JMKind INT NULL,
  JMTypeName VARCHAR(50) NOT NULL DEFAULT '',
  JMTime DECIMAL(18,2) NULL,
  discount_key INT NOT NULL DEFAULT 0,
  discount_value DECIMAL(18,2) NULL,
  IsVisible TINYINT(1) NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

-- 减免记录（按条码查是否用过；缴费保存时每条减免写一条）
CREATE TABLE IF NOT EXISTS tc_Charge_JMRecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ChargeRecordID INT NOT NULL DEFAULT 0,
  CarCode VARCHAR(32) NULL,
  Serial VARCHAR(64) NULL,
  InTime DATETIME NULL,
  JMTypeID INT NOT NULL DEFAULT 0,
  JMKind INT NOT NULL DEFAULT 0,
  JMTypeName VARCHAR(50) NULL,
  JMNumber VARCHAR(255) NOT NULL DEFAULT '',
  JMTime DECIMAL(18,2) NOT NULL DEFAULT 0,
  JMMoney DECIMAL(10,2) NOT NULL DEFAULT 0,
  ChargeMoney DECIMAL(10,2) NOT NULL DEFAULT 0,
  DiscountRoleID INT NOT NULL DEFAULT 0,
  DeptID INT NOT NULL DEFAULT 0,
  DiscountDataSource VARCHAR(8) NULL,
  OperatorID INT NOT NULL DEFAULT 0,
  OperatorDate DATETIME NULL,
  DeviceId INT NOT NULL DEFAULT 0,
  KEY ix_jmnumber (JMNumber)
) DEFAULT CHARSET=utf8mb4;

-- 优惠规则
CREATE TABLE IF NOT EXISTS tc_discountrule (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(10) NOT NULL DEFAULT '',
  name VARCHAR(50) NOT NULL DEFAULT '',
  deptid INT NULL,
  valid INT NOT NULL DEFAULT 0,
  amounts INT NULL,
  JMTypeId INT NULL,
  validbegintime DATETIME NULL,
  validendtime DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 优惠码锁定（多窗口同时扫同一优惠码）
CREATE TABLE IF NOT EXISTS tc_discountlock (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CodeKey VARCHAR(50) NOT NULL DEFAULT '',
  CodeValue VARCHAR(255) NOT NULL DEFAULT '',
  AddTime DATETIME NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- Records of the PM15 pay stations.

-- 非现金缴费记录（ParkingChargeClass.Save_NotCashPayInfo）
CREATE TABLE IF NOT EXISTS tc_notcashpayinfo (
  RecordId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  InTime DATETIME NOT NULL,
  TradeNo VARCHAR(64) NULL,
  PayAmount DECIMAL(10,2) NOT NULL DEFAULT 0,
  ChargeSource INT NOT NULL DEFAULT 0,
  InID INT NOT NULL DEFAULT 0,
  OperatorID INT NOT NULL DEFAULT 0,
  PayTime DATETIME NOT NULL,
  Remark VARCHAR(255) NULL,
  IsSuccess TINYINT(1) NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

-- 异常入场记录（CarInOutRecords.Save_AlarmInRecord：同一车牌多余的入场记录）
CREATE TABLE IF NOT EXISTS tc_alarminrecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CarCode VARCHAR(32) NULL,
  Crdtm DATETIME NOT NULL,
  Serial VARCHAR(64) NULL,
  UserName VARCHAR(64) NULL,
  ChannelID INT NOT NULL DEFAULT 0,
  ParkingLotID INT NOT NULL DEFAULT 0,
  ChargeRuleID INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;
