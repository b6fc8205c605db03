/*
 * Takes one site collection URL, fetches that site's top 200 queries through GetTopQuery, and
 * writes each query string and its count to the database named by SearchPlusConnectionString. Each
 * write goes through the RefreshTopQueryKeywords stored procedure. One connection and command
 * serve every row. Any exception is caught and printed as a single error line.
 */
using System;
using System.Data;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using System.Configuration;

namespace RefreshTopQueryKeywords
{
    class Program
    {
        static void Main(string[] args)
        {
            // Exactly one argument is accepted. Zero or several print the usage text and exit.
            if (args.Length == 0 || args.Length > 1)
            {
                Console.WriteLine("One SiteCollection url was needed.");
                Console.WriteLine("Example:");
                Console.WriteLine("\tRefreshTopQueryKeywords http://moss");
                return;
            }
            try
            {
                using (SPSite site = new SPSite(args[0]))
                using (SPWeb web = site.OpenWeb())
                {
                    GetTopQuery gtq = new GetTopQuery();
                    gtq.SiteGuid = site.ID;
                    gtq.NumberOfResults = 200;
                    DataTable dt = gtq.GetData();
                    // Stops before opening the second database when no query rows come back.
                    if (dt.Rows.Count <= 0)
                        return;
                    using (SqlConnection conn = new SqlConnection(ConfigurationSettings.AppSettings["SearchPlusConnectionString"].ToString()))
                    using (SqlCommand com = new SqlCommand("RefreshTopQueryKeywords", conn))
                    {
                        conn.Open();
                        com.CommandType = CommandType.StoredProcedure;
                        foreach (DataRow item in dt.Rows)
                        {
                            Console.WriteLine(item["queryString"].ToString() + "\t" + item["numQueries"].ToString());
                            Console.WriteLine("Refresh it......");
                            // The command is reused for each row, so old parameters must be
                            // removed. Otherwise the second call would carry duplicate @keyWords
                            // and @numQueries entries.
                            com.Parameters.Clear();
                            com.Parameters.Add(new SqlParameter("@keyWords", item["queryString"].ToString()));
                            com.Parameters.Add(new SqlParameter("@numQueries", item["numQueries"].ToString()));
                            com.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
    }
}
