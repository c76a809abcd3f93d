-- Tables of helper tablesA (merged into db/schema.sql by the integrator).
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
