/*
 * Reads the top search queries for one site from the database named by the SSPconnectionString app
 * setting, using the proc_MSS_QLog_TopQueries stored procedure. Callers set SiteGuid, and
 * optionally NumberOfResults, before calling GetData. GetData returns the first result table, or
 * null when the procedure returns no result set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace RefreshTopQueryKeywords
{
    public class GetTopQuery
    {
        private int _numberofresults = 100;
        public int NumberOfResults
        {
            get { return _numberofresults; }
            set { _numberofresults = value; }
        }
        private Guid _siteguid;
        public DataTable GetData()
        {
            string sspConnectionString = ConfigurationSettings.AppSettings["SSPconnectionString"].ToString();
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(sspConnectionString))
            {
                conn.Open();
                using (SqlCommand com = new SqlCommand("proc_MSS_QLog_TopQueries", conn))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add(new SqlParameter("@siteGuid", SiteGuid));
                    // The SSP-level flag is always sent as true.
                    com.Parameters.Add(new SqlParameter("@isSspLevel", true));
                    com.Parameters.Add(new SqlParameter("@topResultsCount", NumberOfResults));
                    using (SqlDataAdapter adapter = new SqlDataAdapter(com))
                    {
                        adapter.Fill(ds);
                    }
                }
            }
            // Fill adds no table when the procedure returns no result set, so callers may receive
            // null.
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
                return null;
        }

        public Guid SiteGuid
        {
            get { return _siteguid; }
            set { _siteguid = value; }
        }
    }
}
