using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace SearchPlus.Tests
{
    public class SearchPlusDatabaseTests
    {
        internal static SqlConnection Open(string database)
        {
            var db = new SqlConnection("server=127.0.0.1;database=" + database + ";user id=searchplus;password=searchplus");
            db.Open();
            return db;
        }

        // The call of both "did you mean" web parts.
        internal static List<string> RootToWordPinYin(string database, string k)
        {
            var words = new List<string>();
            using (SqlConnection db = Open(database))
            {
                var command = new SqlCommand("EXEC RootToWordPinYin @k", db);
                command.Parameters.AddWithValue("@k", k);
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        words.Add(reader[0].ToString());
            }
            return words;
        }

        // Sets a keyword's query count in SearchPlus, as RefreshTopQueryKeywords does.
        internal static void Refresh(string keyWords, string numQueries)
        {
            using (SqlConnection db = Open("SearchPlus"))
            {
                var command = new SqlCommand("RefreshTopQueryKeywords", db) { CommandType = CommandType.StoredProcedure };
                command.Parameters.AddWithValue("@keyWords", keyWords);
                command.Parameters.AddWithValue("@numQueries", numQueries);
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void RootToWordPinYinFindsHomophonesMostQueriedFirst()
        {
            Refresh("背景", "20");
            Refresh("北京", "30");

            Assert.Equal(new[] { "北京", "背景" }, RootToWordPinYin("SearchPlus", "Bei Jing"));
            Assert.Equal(new[] { "北京", "背景" }, RootToWordPinYin("SearchPlus", "北经"));
            Assert.Equal(new[] { "背景" }, RootToWordPinYin("SearchPlus", "北京"));
        }

        [Fact]
        public void ASqlErrorReachesTheClientAsSqlException()
        {
            // The SSP search database has no RootToWordPinYin.
            var error = Assert.Throws<SqlException>(() => RootToWordPinYin("SharedServices1_Search_DB", "北京"));
            Assert.Contains("roottowordpinyin", error.Message);
        }
    }
}
