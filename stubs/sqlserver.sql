-- SQL Server stand-in: the T-SQL built-ins that the page's SQL calls, as PostgreSQL functions and operators.
create schema if not exists dbo;
create function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create operator + (leftarg = text, rightarg = text, function = textcat);
create function getdate() returns timestamp language sql as 'select localtimestamp';
-- The day part only; a date given as a number counts the days from 1900-01-01, as in T-SQL
create function datediff(part text, startdate int, enddate timestamp) returns int language sql
    as $$select (enddate::date - date '1900-01-01') - startdate$$;
create function dateadd(part text, number int, days int) returns timestamp language sql
    as $$select date '1900-01-01' + days + number$$;
