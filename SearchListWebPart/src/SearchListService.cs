using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;

namespace SearchListWebPart
{
    /// <summary>
    /// The ServiceURL of SearchListWebPart and SaveResultWebPart; both scripts post plain text. cmdtype=l posts the
    /// typed text, URI-encoded, and gets a call of the script's callback Da with the text echoed and the keywords
    /// that begin with it, each with its result count. cmdtype=s posts "s=keyword##c=count" and stores that count.
    /// </summary>
    public class SearchListService : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["SearchPlusConnectionString"]))
            {
                conn.Open();
                if (context.Request.QueryString["cmdtype"] == "l")
                {
                    string typed = Uri.UnescapeDataString(body);
                    StringBuilder words = new StringBuilder(), counts = new StringBuilder();
                    SqlCommand com = new SqlCommand("GetSearchList", conn);
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add(new SqlParameter("@k", typed));
                    using (SqlDataReader reader = com.ExecuteReader())
                    {
                        for (string comma = ""; reader.Read(); comma = ",")
                        {
                            words.Append(comma + "\"" + SearchListWebPart.EncodeJsString(reader[0].ToString()) + "\"");
                            counts.Append(comma + reader[1]);
                        }
                    }
                    context.Response.ContentType = "text/javascript";
                    context.Response.Write("Da([\"" + SearchListWebPart.EncodeJsString(typed) + "\",[" + words + "],[" + counts + "]])");
                }
                else if (context.Request.QueryString["cmdtype"] == "s")
                {
                    int separator = body.LastIndexOf("##c=");
                    SqlCommand com = new SqlCommand("SaveSearchResult", conn);
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add(new SqlParameter("@s", body.Substring(2, separator - 2)));
                    com.Parameters.Add(new SqlParameter("@c", body.Substring(separator + 4)));
                    com.ExecuteNonQuery();
                }
            }
        }
    }
}
