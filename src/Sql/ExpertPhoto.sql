CREATE TABLE Photos (Id serial PRIMARY KEY, DateTime timestamp, Card int, Scanner int, ScannerItem int, Event smallint, Photo bytea);
