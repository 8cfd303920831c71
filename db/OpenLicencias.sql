-- Esquema de la base OpenLicencias, tal como lo mapean los ficheros *.designer.cs
CREATE TABLE [dbo].[Licencias] (
    [id] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nomPc] varchar(50) NOT NULL,
    [app] varchar(50) NOT NULL,
    [empresa] varchar(50) NULL,
    [fechaIni] datetime NOT NULL,
    [fechaFin] datetime NOT NULL
);

CREATE TABLE [dbo].[UsusUpload] (
    [claveUsuario] varchar(50) NOT NULL PRIMARY KEY,
    [empresa] varchar(50) NULL,
    [bloqueado] varchar(1) NULL
);
