CREATE TABLE IF NOT EXISTS Credential (
    CompanyLoginId TEXT,
    Username TEXT,
    Password TEXT,
    SkipSupplementary INTEGER NOT NULL DEFAULT 0,
    SkipImages INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS WebServiceSetting (
    Environment TEXT PRIMARY KEY,
    Name TEXT NOT NULL,
    Url TEXT NOT NULL
);

INSERT OR IGNORE INTO WebServiceSetting (Environment, Name, Url)
VALUES ('local', 'Local stub server', 'http://localhost:5085/EstImageService.asmx');

CREATE TABLE IF NOT EXISTS AccMappings (
    MoneyWorksAccount TEXT PRIMARY KEY,
    MoneyWorksAccName TEXT,
    UniqAccount TEXT,
    UniqAccountName TEXT
);
