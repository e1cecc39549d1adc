-- The program's own tables, as far as the page's SQL and its procedures name them, and its procedures.
create table tbl_master_contact (
    cnt_internalId varchar(10) primary key, cnt_UCC varchar(20),
    cnt_firstName varchar(50), cnt_middleName varchar(50), cnt_lastName varchar(50),
    cnt_PAN varchar(10), cnt_Mobile varchar(15), cnt_Email varchar(100), cnt_Aadhaar varchar(12), cnt_Address varchar(200));
create table tbl_master_user (user_id int primary key, user_loginId varchar(50), user_contactId varchar(10));
-- A segment of a company on an exchange, exch_segmentName as 'NSE - CM'
create table tbl_master_companyExchange (
    exch_internalId int primary key, exch_compId varchar(20), exch_segmentName varchar(20), exch_TMCode varchar(20));
-- A client registered in a segment
create table tbl_master_contactExchange (crg_cntId varchar(10), crg_exchId int, crg_regDate date);
create table Trans_ExportFiles (
    ExportFiles_ID serial primary key, ExportFiles_Segment int, ExportFiles_Type varchar(10), ExportFiles_BatchNumber int,
    ExportFiles_Name varchar(100), ExportFiles_Path varchar(200), ExportFiles_CreateUser int, ExportFiles_CreateDateTime timestamp);
create table tbl_master_GlobalSettings (GS_Segment int, GS_Name varchar(50), GS_Value int);

create function dbo.GetGlobalSettingsValue(Segment text, SettingName text) returns int language sql as
    $$select coalesce((select GS_Value from tbl_master_GlobalSettings where GS_Segment = Segment::int and GS_Name = SettingName), 0)$$;

-- InsertIntoTable('SPECIFICCOL', table, columns, values): inserts the values, written as SQL, into those columns;
-- answers the number of rows inserted
create function InsertIntoTable(Action text, TableName text, Columns text, FieldValues text) returns int language plpgsql as
    $$declare n int; begin execute format('insert into %I (%s) values (%s)', lower(TableName), Columns, FieldValues);
    get diagnostics n = row_count; return n; end$$;

-- UCIUPLOAD: the company's clients registered in the segment between the dates (all when Clientsinternalid is 'NA',
-- else those of its list 'id1','id2'), as five result sets: 0 the records to upload, shaped for the exchange;
-- 1 the number of clients; 2 the number of good records; 3 the clients that lack mandatory data; 4 those clients
-- with -1 in each missing field. A record holds the account type when there is one, the client code, name and PAN,
-- and the mobile and e-mail, Aadhaar and address, all of them, or those that the Only... flags choose.
create function UCIUPLOAD(Segmentname text, Company text, Clientsinternalid text, Fromdate timestamp, Todate timestamp,
    BseAccounttype text, Batuser text, OnlyEmailMobile text, OnlyAdhaar text, OnlyAddress text)
    returns setof refcursor language plpgsql as $$
declare
    c0 refcursor; c1 refcursor; c2 refcursor; c3 refcursor; c4 refcursor;
    allfields boolean := 'True' not in (OnlyEmailMobile, OnlyAdhaar, OnlyAddress);
    fields text[] := array['ucc', 'name', 'pan'];
    exchange text := left(Segmentname, 3);
    missing text;
    shown text := '';
    marked text := '';
begin
    create temp table uci on commit drop as
    select c.cnt_internalId id, e.exch_segmentName seg, r.crg_regDate regdate, BseAccounttype acctype, trim(c.cnt_UCC) ucc,
        trim(concat_ws(' ', nullif(trim(c.cnt_firstName), ''), nullif(trim(c.cnt_middleName), ''), nullif(trim(c.cnt_lastName), ''))) "name",
        trim(c.cnt_PAN) pan, trim(c.cnt_Mobile) mobile, trim(c.cnt_Email) email, trim(c.cnt_Aadhaar) aadhaar, trim(c.cnt_Address) address
    from tbl_master_contact c
        join tbl_master_contactExchange r on r.crg_cntId = c.cnt_internalId
        join tbl_master_companyExchange e on e.exch_internalId = r.crg_exchId
    where e.exch_compId = Company and e.exch_segmentName = Segmentname and r.crg_regDate between Fromdate::date and Todate::date
        and (Clientsinternalid = 'NA' or c.cnt_internalId = any(string_to_array(replace(Clientsinternalid, '''', ''), ',')));

    if allfields or OnlyEmailMobile = 'True' then fields := fields || array['mobile', 'email']; end if;
    if allfields or OnlyAdhaar = 'True' then fields := fields || array['aadhaar']; end if;
    if allfields or OnlyAddress = 'True' then fields := fields || array['address']; end if;
    missing := array_to_string(array(select format('coalesce(%I, '''') = ''''', f) from unnest(fields) f), ' or ');
    if coalesce(BseAccounttype, '') <> '' then fields := 'acctype'::text || fields; end if;
    for i in 1 .. array_length(fields, 1) loop
        -- BSE: each field but the last carries its separator
        shown := shown || case when i > 1 then ', ' else '' end
            || case when exchange = 'BSE' and i < array_length(fields, 1) then format('%I || ''|'' %I', fields[i], fields[i]) else quote_ident(fields[i]) end;
        marked := marked || case when i > 1 then ', ' else '' end
            || format('case when coalesce(%I, '''') = '''' then ''-1'' else %I end %I', fields[i], fields[i], fields[i]);
    end loop;
    -- NSE: two leading and one trailing column that the page doesn't write
    if exchange = 'NSE' then shown := 'id, seg, ' || shown || ', regdate'; end if;

    open c0 for execute format('select %s from uci where not (%s) order by ucc', shown, missing);
    open c1 for select count(*) from uci;
    open c2 for execute format('select count(*) from uci where not (%s)', missing);
    open c3 for execute format('select id, ucc from uci where %s order by ucc', missing);
    open c4 for execute format('select %s from uci where %s order by ucc', marked, missing);
    return next c0; return next c1; return next c2; return next c3; return next c4;
end $$;
