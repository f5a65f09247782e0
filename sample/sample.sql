-- Sample rows for sample/Job.xlsx: job 101, template 5, with a sub-object table of rooms.
INSERT INTO Valuers VALUES ('V1', 'Jane Valuer');
INSERT INTO Jobs VALUES (101, 'V1', '12 High St', 'Comma', 1);
INSERT INTO ReportTemplates VALUES (5, 'Residential', 0);
INSERT INTO Scenarios VALUES (1, 101, 'Base');
INSERT INTO WorksheetMetadata VALUES ('5', 'Summary', 'Address', 'AF.C4.Valuations.1.AD1.Address');
INSERT INTO Valuations VALUES (101, 'V1', 5, 1);
INSERT INTO Valuations2 VALUES (101);
INSERT INTO Valuations3 VALUES (101);
INSERT INTO Valuations4 VALUES (101);
INSERT INTO Valuations5 VALUES (101);
INSERT INTO Tabs VALUES (101, 'T1', '0', 'Valuation', 0), (101, 'P', '0', 'Property', 1), (101, 'T2', 'P', 'Rooms', 0),
    (101, 'R1', 'T2', 'Kitchen', 0), (101, 'R2', 'T2', 'Lounge', 1), (101, 'R3', 'T2', 'Bedroom', 2);
INSERT INTO EFields (JobID, FieldID, TableName, FieldName, KeyID, TabID, DataType, RowID_SqEv, HasFormula, InWordsFieldID, Value) VALUES
    (101, 'MV', 'Valuations', 'MarketValue', '1', 'T1', 'Number', 1, 0, 'MVW', '250,000'),
    (101, 'MVW', 'Valuations', 'MarketValueInWords', '1', 'T1', 'String', 2, 0, NULL, ''),
    (101, 'VD', 'Valuations', 'ValuationDate', '1', 'T1', 'Date', 3, 0, NULL, '12 Mar 2024'),
    (101, 'RT', 'Valuations', 'Rent', '1', 'T1', 'Number', 4, 0, NULL, '10,000'),
    (101, 'AD', 'Valuations', 'Address', '1', 'T1', 'String', 5, 0, NULL, '12 High St'),
    (101, 'PN', 'Valuations', 'PropertyName', '1', 'T1', 'String', 6, 0, NULL, 'Semi-detached house'),
    (101, 'TN', 'Valuations', 'Tenure', '1', 'T1', 'String', 7, 0, NULL, 'Freehold'),
    (101, 'RoomName', 'so_Rooms', 'RoomName', 'R1', 'R1', 'String', 8, 0, NULL, 'Kitchen'),
    (101, 'Area', 'so_Rooms', 'Area', 'R1', 'R1', 'Number', 9, 0, NULL, '12'),
    (101, 'RoomName', 'so_Rooms', 'RoomName', 'R2', 'R2', 'String', 10, 0, NULL, 'Lounge'),
    (101, 'Area', 'so_Rooms', 'Area', 'R2', 'R2', 'Number', 11, 0, NULL, '20'),
    (101, 'RoomName', 'so_Rooms', 'RoomName', 'R3', 'R3', 'String', 12, 0, NULL, 'Bedroom'),
    (101, 'Area', 'so_Rooms', 'Area', 'R3', 'R3', 'Number', 13, 0, NULL, '14');
CREATE TABLE so_Rooms (RoomsID TEXT, JobID INTEGER, RoomName TEXT, Area TEXT, _Record_Action TEXT);
INSERT INTO so_Rooms VALUES ('R1', 101, 'Kitchen', '12', ''), ('R2', 101, 'Lounge', '20', ''), ('R3', 101, 'Bedroom', '14', '');
