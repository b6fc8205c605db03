/*
 * Renders an ASP.NET web part that reads the page's "k" request value, passes it to the
 * RootToWordPinYin stored procedure, and writes each returned first-column value as a link that
 * reloads the same page with that value as "k". The connection string is an editable web part
 * property read on every render. SQL errors are written HTML-encoded into the page instead of
 * being thrown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;


namespace KeywordsSpellChecker_CN
{
    public class KeywordsSpellChecker_CN : System.Web.UI.WebControls.WebParts.WebPart
    {
        [WebBrowsable(true),WebDisplayName("SearchPlus Database ConnectionString"),WebDescription("")]
        public string SearchPlusConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Default used until the property is set in the web part editor.
        /// </summary>
        private string _connectionString = "user id=SearchPlus;pwd=YOUR_PASSWORD;database=SearchPlus;Initial Catalog=SearchPlus;server=db-server.example";

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                string sCurQuery = this.Page.Request.Params["k"] ?? string.Empty;

                // A missing or whitespace-only query writes nothing and opens no connection.
                if (sCurQuery.Trim() != string.Empty)
                {
                    using (SqlConnection db = new SqlConnection(this._connectionString))
                    {
                        db.Open();

                        SqlCommand dbCmd = new SqlCommand("EXEC RootToWordPinYin @k", db);
                        // The query is bound as a parameter, not concatenated into the command
                        // text.
                        dbCmd.Parameters.AddWithValue("@k", sCurQuery);

                        SqlDataReader sqlReader = dbCmd.ExecuteReader();

                        // The heading is written only when the procedure returns at least one row.
                        if (sqlReader.HasRows)
                        {
                            writer.Write("<BR><B>您是否要查询： </b>");

                            while (sqlReader.Read())
                            {
                                string sWord = sqlReader[0].ToString();
                                // The link keeps only host and path, so the port, original scheme
                                // and other query parameters are dropped.
                                string sHref = "http://" + this.Page.Request.Url.Host + this.Page.Request.Url.AbsolutePath + "?k=" + HttpUtility.UrlEncode(sWord);
                                writer.Write("<a href='" + HttpUtility.HtmlAttributeEncode(sHref) + "'>" + HttpUtility.HtmlEncode(sWord) + "</a>&nbsp;");
                            }
                        }
                        sqlReader.Close();
                        db.Close();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // Only SqlException is caught; any other exception propagates.
                writer.Write(HttpUtility.HtmlEncode(sqlEx.Message));
            }
        }
    }
}
