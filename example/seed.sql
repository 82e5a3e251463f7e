INSERT INTO Card VALUES (1001, 'לקוח לדוגמה', 'הרצל 1', 'תל אביב', '6100000', '03-5555555', 'א');
INSERT INTO ShivukIndex VALUES ('A100', 'Widget', NULL, NULL, '7290000000011', 1, 0, 0, 0, 'יח`', 4, 10, 1, NULL, NULL, 'כן', 0, 0, '2026-01-01 00:00:00', NULL, 1);
INSERT INTO ShivukIndex VALUES ('B200', 'Gadget', NULL, NULL, '7290000000028', 1, 0, 0, 0, 'יח`', 10, 25, 1, NULL, NULL, 'כן', 0, 0, '2026-01-01 00:00:00', NULL, 1);
INSERT INTO ShivukWareHouse VALUES (1, 'Main');
INSERT INTO Maam VALUES (17);
