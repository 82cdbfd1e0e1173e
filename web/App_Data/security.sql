-- The database of the site: the service and session keys, and the tables that Mono's
-- SqliteMembershipProvider and SqliteRoleProvider query. start.sh makes security.sqlite from it.
CREATE TABLE sso_Service (
    ID VARCHAR(50) NOT NULL PRIMARY KEY,
    KeyFile VARCHAR(50),
    LastActiveDate DATETIME,
    ExpirationDate DATETIME,
    CreateDate DATETIME
);

CREATE TABLE sso_Session (
    "Key" VARCHAR(50) NOT NULL PRIMARY KEY,
    UserID GUID,
    ExpirationDate DATETIME
);

CREATE TABLE Users (
    pId GUID NOT NULL PRIMARY KEY,
    Username VARCHAR(255) NOT NULL,
    ApplicationName VARCHAR(255) NOT NULL,
    Email VARCHAR(128),
    Comment VARCHAR(128),
    Password VARCHAR(255) NOT NULL,
    PasswordQuestion VARCHAR(255),
    PasswordAnswer VARCHAR(255),
    IsApproved BOOLEAN,
    LastActivityDate DATETIME,
    LastLoginDate DATETIME,
    LastPasswordChangedDate DATETIME,
    CreationDate DATETIME,
    IsOnLine BOOLEAN,
    IsLockedOut BOOLEAN,
    LastLockedOutDate DATETIME,
    FailedPasswordAttemptCount INTEGER,
    FailedPasswordAttemptWindowStart DATETIME,
    FailedPasswordAnswerAttemptCount INTEGER,
    FailedPasswordAnswerAttemptWindowStart DATETIME,
    UNIQUE (Username, ApplicationName)
);

CREATE TABLE Roles (
    Rolename VARCHAR(255) NOT NULL,
    ApplicationName VARCHAR(255) NOT NULL,
    PRIMARY KEY (Rolename, ApplicationName)
);

CREATE TABLE UsersInRoles (
    Username VARCHAR(255) NOT NULL,
    Rolename VARCHAR(255) NOT NULL,
    ApplicationName VARCHAR(255) NOT NULL,
    PRIMARY KEY (Username, Rolename, ApplicationName)
);

-- The sign-up page puts every new account into this role.
INSERT INTO Roles (Rolename, ApplicationName) VALUES ('Public', '/');

-- Its members may act on every account and role and get service keys (Utility.AdministratorRole);
-- the README tells how the first one is made.
INSERT INTO Roles (Rolename, ApplicationName) VALUES ('Administrator', '/');
