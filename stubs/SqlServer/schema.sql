-- Stand-in for SQL Server: the tables that the back end's SQL names. Every catalog, master
-- included, gets them.

-- master: which account set (database) serves a WeChat user name or card
CREATE TABLE WxPublicDB (username TEXT, AppID TEXT, dbname TEXT);
CREATE TABLE WxPublicDBFormCardId (CardId TEXT, dbname TEXT);

-- an account set
CREATE TABLE VIPCardTypes (CardTypeID INTEGER PRIMARY KEY, CardTypeName TEXT, Discount REAL DEFAULT 100,
    AutoDiscount INTEGER DEFAULT 0, Integral INTEGER DEFAULT 0, Extend TEXT);
CREATE TABLE vipcardautodiscounts (cardtypeid INTEGER, discountbegin REAL, discountend REAL, discountRate REAL);
CREATE TABLE VIPCards (CardID INTEGER PRIMARY KEY, CardNo TEXT, CardTypeID INTEGER, CardState INTEGER DEFAULT 0,
    HandOutDate TEXT, ValidDate TEXT, HolderName TEXT, HolderID TEXT, HolderTel TEXT, HolderBirthday TEXT,
    HolderAdd TEXT, Comment TEXT, LastDate TEXT, LastTotal REAL, LastRate REAL, LastDiscountTotal REAL,
    NowTotal REAL DEFAULT 0, NowDiscountTotal REAL, BtypeID TEXT, IniTotal REAL DEFAULT 0, IniSave REAL DEFAULT 0,
    SumSave REAL DEFAULT 0, CurSave REAL DEFAULT 0, NowIntegralQty REAL DEFAULT 0, UsedIntegral REAL DEFAULT 0,
    IniIntegralQty REAL DEFAULT 0, SaveMenID TEXT, wxopenid TEXT, wxcardid TEXT, wxcardcode TEXT);
-- which WeChat card (CardID) a card type is bound to
CREATE TABLE WxPublicCardBind (CardID TEXT, CardTypeID INTEGER);
-- the WeChat cards and their review state (Passed: 1 passed, 2 refused)
CREATE TABLE WxPublicCardType (CardID TEXT, Passed INTEGER DEFAULT 0, brandname TEXT, title TEXT);
-- the messages that Xw_SendMsg sends
CREATE TABLE Xw_Msg (SendID TEXT, ReciveID TEXT, MSG TEXT, MSGAddtion TEXT, MSGType TEXT);
