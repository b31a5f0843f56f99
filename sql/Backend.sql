-- Schema of the back end's database (Microsoft SQL Server).

create table [User] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Organizations nvarchar(max) null,
    Role int null,
    Phone nvarchar(50) not null,
    Email nvarchar(100) null,
    Password nvarchar(100) not null,
    Signature nvarchar(max) null,
    IsDeveloper bit not null default 0,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Role] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Power nvarchar(max) null,
    Description nvarchar(max) null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Organization] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    IsCarOwners bit not null default 0,
    IsBedstandOwners bit not null default 0,
    Description nvarchar(max) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Bedstand] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Nickname nvarchar(50) not null,
    Organization int not null,
    Status nvarchar(20) not null,
    RunningState nvarchar(20) not null,
    Tag nvarchar(max) not null,
    Sort int not null default 0,
    RunningCount int not null default 0,
    RepairingCount int not null default 0,
    RunningTotal int not null default 0,
    RepairingTotal int not null default 0,
    Description nvarchar(max) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Testtype] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Nickname nvarchar(50) not null,
    IsListable bit not null default 0,
    Organization int not null,
    Description nvarchar(max) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Vehicletype] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    IsEnabled bit not null default 0,
    InstanceCount int not null default 0,
    RunningTotal int not null default 0,
    Description nvarchar(max) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Car] (
    Id int identity(1,1) primary key,
    Number nvarchar(50) not null,
    Description nvarchar(max) not null,
    Owner int not null,
    Testtype int not null,
    Vehicletype int not null,
    Status nvarchar(20) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Flow] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Type nvarchar(50) not null,
    IsBedstand bit not null default 0,
    IsEnabled bit not null default 0,
    IsValid bit not null default 0,
    HelpText nvarchar(max) not null,
    HintText nvarchar(max) not null,
    Description nvarchar(max) not null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Flowversion] (
    Id int identity(1,1) primary key,
    Flow int not null,
    Version int not null,
    Steps nvarchar(max) not null,
    IsCurrent bit not null default 0,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Instance] (
    Id int identity(1,1) primary key,
    Car int null,
    Bedstand int null,
    Vehicletype int null,
    IsBedstand bit not null default 0,
    PreviousTraceStep nvarchar(50) null,
    PreviousTraceInfo nvarchar(max) null,
    Description nvarchar(max) not null,
    Flow int not null,
    Flowversion int not null,
    InboxOrganization int null,
    InboxUser int null,
    OutboxUsers nvarchar(max) null,
    IsFinished bit not null default 0,
    IsStarted bit not null default 0,
    IsAbort bit not null default 0,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Trace] (
    Id int identity(1,1) primary key,
    PreviousTrace int null,
    Step nvarchar(50) not null,
    [User] int null,
    Car int null,
    Bedstand int null,
    RunningState nvarchar(20) null,
    StepRunningState nvarchar(20) null,
    Vehicletype int null,
    IsBedstand bit not null default 0,
    Organization int null,
    YellowDue datetime null,
    RedDue datetime null,
    DueDays decimal(18,2) not null default 0,
    Percentage int not null default 0,
    Color nvarchar(20) not null,
    Instance int not null,
    Handler int null,
    Info nvarchar(max) not null default '',
    IsFinished bit not null default 0,
    IsSkipWeekend bit not null default 0,
    StartDate datetime not null,
    EndDate datetime null,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Chip] (
    Id int identity(1,1) primary key,
    PreviousChip int null,
    Instance int not null,
    Console int null,
    Trace int not null,
    StartDate datetime not null,
    EndDate datetime null,
    YellowDue datetime null,
    RedDue datetime null,
    Color nvarchar(20) not null,
    Handler int null,
    State nvarchar(20) not null,
    IsFinished bit not null default 0,
    Creater int not null,
    CreatedDate datetime not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Console] (
    Id int identity(1,1) primary key,
    Name nvarchar(50) not null,
    Organization int not null,
    Description nvarchar(max) not null,
    HelpText nvarchar(max) not null,
    OnYellowTimeout int not null,
    OnRedTimeout int not null,
    OnColor nvarchar(20) not null,
    OffYellowTimeout int not null,
    OffRedTimeout int not null,
    OffColor nvarchar(20) not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Workshop] (
    Id int identity(1,1) primary key,
    Number nvarchar(50) not null,
    Organization int not null,
    Description nvarchar(max) not null,
    Modifier int not null,
    ModifiedDate datetime not null
);

create table [Deleted] (
    Id int identity(1,1) primary key,
    Model nvarchar(50) not null,
    TargetIds nvarchar(max) not null,
    CreatedDate datetime not null
);

create table [EventLog] (
    Id int identity(1,1) primary key,
    TargetIds nvarchar(max) null,
    CodeTag nvarchar(100) null,
    LogName nvarchar(100) null,
    Content nvarchar(max) null,
    CreatedDate datetime not null
);

create table [ErrorLog] (
    Id int identity(1,1) primary key,
    TargetIds nvarchar(max) null,
    CodeTag nvarchar(100) null,
    LogName nvarchar(100) null,
    ErrorMsg nvarchar(max) null,
    Content nvarchar(max) null,
    CreatedDate datetime not null
);
