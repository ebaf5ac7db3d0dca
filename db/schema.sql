create table alarminfo (
    alarmnumber varchar,
    neid varchar,
    middleobjectid varchar,
    smallobjectid varchar,
    source varchar,
    sourcename varchar,
    objclass varchar,
    additionalinfo varchar,
    alarmcounter integer,
    alarmtype varchar,
    alarmlevel varchar,
    alarmcause varchar,
    original_type varchar,
    original_level varchar,
    originalcause varchar,
    probablecause varchar,
    starttime timestamp,
    laststarttime timestamp,
    inserttime timestamp,
    iscleared smallint,
    clearperson varchar,
    cleartime timestamp,
    isacked smallint,
    ackperson varchar,
    acktime timestamp,
    assignperson varchar,
    assigntime timestamp,
    vendorid varchar,
    territory_id integer
);

create table xtbm (
    xtbm varchar,
    xtxx varchar
);

create table province (
    pro_id integer,
    pro_name varchar
);

create table territory (
    prov_id integer,
    territory_id integer,
    territory_name varchar
);
