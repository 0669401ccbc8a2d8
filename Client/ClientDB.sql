-- The data owner's database (ClientDB): the sample tables, their encrypted copies and TBL_PROPERTIES.
-- Encrypted values keep the order of the plain ones: Distance * 7 + 3, Price * 2 + 7.

CREATE TABLE TBL_PROPERTIES (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    CLIENT_NAME NVARCHAR(50) NOT NULL,
    TABLE_NAME NVARCHAR(50) NOT NULL,
    PROPERTY_NAME NVARCHAR(50) NOT NULL,
    MIN_VALUE INT NOT NULL,
    MAX_VALUE INT NOT NULL
);

CREATE TABLE Hotel_Data (ID INT PRIMARY KEY, Distance INT NOT NULL, Price INT NOT NULL);
INSERT INTO Hotel_Data (ID, Distance, Price) VALUES
    (1, 7, 70), (2, 7, 80), (3, 7, 90), (4, 7, 110), (5, 1, 130),
    (6, 2, 100), (7, 3, 60), (8, 4, 50), (9, 5, 40), (10, 6, 120);

CREATE TABLE Hotel_Data_Encrypted (ID INT PRIMARY KEY, Distance INT NOT NULL, Price INT NOT NULL);
INSERT INTO Hotel_Data_Encrypted (ID, Distance, Price) VALUES
    (1, 52, 147), (2, 52, 167), (3, 52, 187), (4, 52, 227), (5, 10, 267),
    (6, 17, 207), (7, 24, 127), (8, 31, 107), (9, 38, 87), (10, 45, 247);

CREATE TABLE Hostel_Data (ID INT PRIMARY KEY, Price INT NOT NULL);
INSERT INTO Hostel_Data (ID, Price) VALUES (1, 35), (2, 45), (3, 55), (4, 65), (5, 75), (6, 85);

CREATE TABLE Hostel_Data_Encrypted (ID INT PRIMARY KEY, Price INT NOT NULL);
INSERT INTO Hostel_Data_Encrypted (ID, Price) VALUES (1, 77), (2, 97), (3, 117), (4, 137), (5, 157), (6, 177);
