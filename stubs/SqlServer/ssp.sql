-- Stand-in for SharePoint's SSP search database (SharedServices1_Search_DB), for PostgreSQL: its query log
-- and the procedure that reads the most frequent queries from it.

CREATE TABLE QueryLog (
    SiteGuid uuid,
    QueryString text NOT NULL
);

-- The most frequent queries, of the whole log when isSspLevel, else of that site: at most topResultsCount.
CREATE FUNCTION proc_MSS_QLog_TopQueries(siteGuid uuid, isSspLevel boolean, topResultsCount integer)
RETURNS TABLE ("queryString" text, "numQueries" integer) AS $$
    SELECT QueryString, count(*)::integer FROM QueryLog
    WHERE $2 OR SiteGuid = $1
    GROUP BY QueryString
    ORDER BY count(*) DESC, QueryString
    LIMIT $3
$$ LANGUAGE sql STABLE;
