-- STAND-IN for the SQL Server database CB: the API users' settings.
CREATE TABLE ApiUsersSetting (UserName TEXT, Password TEXT, Year INT, Company TEXT, WareHouse INT, SalesCard INT, PriceList INT);
