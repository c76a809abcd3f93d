-- Tables of tablesB: find-my-car records and areas, discount types, discount rules,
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

-- 减免记录（这里只查条码；写入见收费记录一方）
CREATE TABLE IF NOT EXISTS tc_Charge_JMRecord (
  RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JMNumber VARCHAR(255) NOT NULL DEFAULT '',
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
