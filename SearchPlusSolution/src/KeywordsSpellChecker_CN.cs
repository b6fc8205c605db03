/*
 * Renders alternative search terms for the page's "k" request parameter by passing it to the
 * RootToWordPinYin stored procedure and turning the first column of each returned row into a link.
 * Render does all the work on each request. The only shared state is the connection string, which
 * the shared personalizable property exposes for editing.
 */
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web;

namespace SearchPlusSolution
{
    [Guid("a7d2b3f5-9fae-45b9-b7da-cd4ea20a7208")]
    public class KeywordsSpellChecker_CN : WebPart
    {
        /// <summary>
        /// This is the default until the shared property is set, and Render reads this field
        /// directly.
        /// </summary>
        private string _connectionString = "user id=SearchPlus;pwd=<password>;database=SearchPlus;Initial Catalog=SearchPlus;server=(local)";
        public KeywordsSpellChecker_CN()
        {
            // Exporting all properties means this connection string is written out too when the
            // part is exported.
            this.ExportMode = WebPartExportMode.All;
        }


        [WebDescription("SearchPlus Database ConnectionString")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [Category("Custom Property")]
        [WebDisplayName("ConnectionString")]
        public string SearchPlusConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        /// <summary>
        /// Render this Web Part to the output parameter specified.
        /// </summary>
        /// <param name="writer"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                if (Page.Request.Params["k"] != null)
                {
                    string query = Page.Request.Params["k"];

                    // A blank or whitespace-only query writes nothing and opens no connection.
                    if (query.Trim() != string.Empty)
                    {
                        using (SqlConnection sqlconn = new SqlConnection())
                        {
                            sqlconn.ConnectionString = _connectionString;
                            sqlconn.Open();
                            SqlCommand sqlCommand = new SqlCommand("EXEC RootToWordPinYin @k", sqlconn);
                            sqlCommand.Parameters.AddWithValue("@k", query);
                            SqlDataReader myDataReader = sqlCommand.ExecuteReader();

                            // With no rows the heading is omitted as well, so the part renders
                            // empty.
                            if (myDataReader.HasRows)
                            {
                                writer.Write("<BR><B>您是否要查询： </b>");
                                while (myDataReader.Read())
                                {
                                    string suggestion = myDataReader[0].ToString();
                                    // Each link keeps the host and path but replaces the whole
                                    // query string with the encoded suggestion, so other
                                    // parameters are dropped. For example, a suggestion "a b"
                                    // yields "?k=a+b".
                                    string href = "http://" + Page.Request.Url.Host + Page.Request.Url.AbsolutePath + "?k=" + HttpUtility.UrlEncode(suggestion);
                                    writer.Write("<a href=\"" + HttpUtility.HtmlEncode(href) + "\">" + HttpUtility.HtmlEncode(suggestion) + "</a>&nbsp;");
                                }
                            }
                            myDataReader.Close();
                            sqlconn.Close();
                        }
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is caught, and its encoded message replaces the suggestions.
                // Other exceptions propagate.
                writer.Write(HttpUtility.HtmlEncode(se.Message));
            }
        }
    }
}
