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

        internal static void Call(string procedure, params SqlParameter[] parameters)
        {
            using (SqlConnection db = Open("SearchPlus"))
            {
                var command = new SqlCommand(procedure, db) { CommandType = CommandType.StoredProcedure };
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void RootToWordPinYinFindsHomophonesMostQueriedFirst()
        {
            Call("RefreshTopQueryKeywords", new SqlParameter("@keyWords", "背景"), new SqlParameter("@numQueries", "20"));
            Call("RefreshTopQueryKeywords", new SqlParameter("@keyWords", "北京"), new SqlParameter("@numQueries", "30"));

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
