CREATE TABLE USERS (
    Username NVARCHAR(50),
    Password NVARCHAR(50),
    IPAddress NVARCHAR(50)
);
