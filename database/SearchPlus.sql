-- The SearchPlus database, for PostgreSQL: keywords with their pinyin, query count and result count.
-- Run by psql in the database SearchPlus, as its owner.

CREATE TABLE PinYin (
    Character text PRIMARY KEY,
    Reading text NOT NULL
);

-- Each Chinese character's heaviest reading in Debian's rime-data-luna-pinyin: lines "char<TAB>reading[<TAB>weight%]".
CREATE TEMP TABLE Dictionary (Line text);
\copy Dictionary FROM '/usr/share/rime-data/luna_pinyin.dict.yaml' WITH (DELIMITER E'\x01')
INSERT INTO PinYin
SELECT DISTINCT ON (f[1]) f[1], f[2]
FROM (SELECT string_to_array(Line, E'\t') AS f FROM Dictionary) d
WHERE array_length(f, 1) >= 2 AND char_length(f[1]) = 1 AND f[1] <> '#'
ORDER BY f[1], coalesce(rtrim(f[3], '%')::numeric, 0) DESC;

CREATE TABLE Keywords (
    Keyword text PRIMARY KEY,
    PinYin text NOT NULL,
    NumQueries integer NOT NULL DEFAULT 0,
    NumResults integer NOT NULL DEFAULT 0
);
CREATE INDEX Keywords_PinYin ON Keywords (PinYin);

-- The pinyin of a text: each Chinese character's reading, other letters lower-cased, spaces dropped.
CREATE FUNCTION ToPinYin(text) RETURNS text AS $$
    SELECT coalesce(string_agg(coalesce(p.Reading, lower(c)), '' ORDER BY n), '')
    FROM regexp_split_to_table($1, '') WITH ORDINALITY AS s(c, n)
    LEFT JOIN PinYin p ON p.Character = s.c
    WHERE c !~ '\s'
$$ LANGUAGE sql STABLE;

-- The query count of a keyword, which arrives as text; a new keyword is added with its pinyin.
CREATE FUNCTION RefreshTopQueryKeywords(keyWords text, numQueries text) RETURNS void AS $$
    INSERT INTO Keywords (Keyword, PinYin, NumQueries) VALUES ($1, ToPinYin($1), $2::integer)
    ON CONFLICT (Keyword) DO UPDATE SET NumQueries = EXCLUDED.NumQueries
$$ LANGUAGE sql;

-- "Did you mean": the keywords that sound like k, k itself left out, most-queried first.
CREATE FUNCTION RootToWordPinYin(k text) RETURNS TABLE ("Word" text) AS $$
    SELECT Keyword FROM Keywords WHERE PinYin = ToPinYin($1) AND Keyword <> $1
    ORDER BY NumQueries DESC, Keyword
$$ LANGUAGE sql STABLE;

-- Autocomplete: the keywords that begin with k, most-queried first, each with its result count.
CREATE FUNCTION GetSearchList(k text) RETURNS TABLE ("Keyword" text, "NumResults" integer) AS $$
    SELECT Keyword, NumResults FROM Keywords WHERE starts_with(Keyword, $1)
    ORDER BY NumQueries DESC, Keyword
$$ LANGUAGE sql STABLE;

-- The result count of a keyword as the results page's script cut it (" 1234"); a new keyword is added with its pinyin.
CREATE FUNCTION SaveSearchResult(s text, c text) RETURNS void AS $$
    INSERT INTO Keywords (Keyword, PinYin, NumResults) VALUES ($1, ToPinYin($1), trim($2)::integer)
    ON CONFLICT (Keyword) DO UPDATE SET NumResults = EXCLUDED.NumResults
$$ LANGUAGE sql;
