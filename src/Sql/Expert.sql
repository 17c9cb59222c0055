CREATE TABLE Employees (Id serial PRIMARY KEY, FirstName varchar(64), LastName varchar(64));

CREATE TABLE Cards (Id serial PRIMARY KEY, Number bigint, VirtualNumber varchar(32), Code varchar(32), Employee int, LastDateTime timestamp, LastEvent smallint, LastScanner int, LastScannerItem int, UseCount int, UseAccessControlCount int, Type smallint);

CREATE TABLE Scanners (Id serial PRIMARY KEY, Ip varchar(64), Active boolean, Type smallint, Description varchar(256));

CREATE TABLE ScannerItems (Id serial PRIMARY KEY, Scanner int, Device smallint, Reader smallint, ModeKD smallint, ModeRCP1 smallint, ModeRCP2 smallint,
    TimeZone1 varchar(256), TimeZone2 varchar(256), TimeZone3 varchar(256), TimeZone4 varchar(256), TimeZone5 varchar(256), TimeZone6 varchar(256), TimeZone7 varchar(256),
    Camera int, CameraSync int, DoorExpert boolean, Description varchar(256), Parameters varchar(256));

CREATE TABLE Cameras (Id serial PRIMARY KEY, Ip varchar(64), Port int, Login varchar(64), Password varchar(256), Command varchar(256), Url varchar(256), Active boolean, X int, Y int, Size int, Description varchar(256));

CREATE TABLE AccessControl (Id serial PRIMARY KEY, Card int, Scanner int, Reader1 varchar(64), Reader2 varchar(64), Reader3 varchar(64), Reader4 varchar(64), Reader5 varchar(64), Reader6 varchar(64));

CREATE TABLE TimeZones (Id serial PRIMARY KEY, Name varchar(64), Code varchar(32),
    Monday varchar(256), Tuesday varchar(256), Wednesday varchar(256), Thursday varchar(256), Friday varchar(256), Saturday varchar(256), Sunday varchar(256));

CREATE TABLE AccessControlEvents (Id serial PRIMARY KEY, DateTime timestamp, Type smallint, CardNumber bigint, Scanner int, ScannerItem int, State smallint, Authorize smallint, Data varchar(256));

CREATE TABLE Events (Id serial PRIMARY KEY, DateTime timestamp, CardNumber bigint, Type smallint, Scanner int);

CREATE TABLE OrderBarcodeEvents (Id serial PRIMARY KEY, DateTime timestamp, CardNumber bigint, Barcode varchar(32), Scanner int);
