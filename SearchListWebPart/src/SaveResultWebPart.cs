/*
 * Writes an inline script that reads a result count from the element with id SRST and the keyword
 * from the first INPUT whose name contains "InputKeywords", then posts both to ServiceURL with
 * cmdtype=s. The URL is a personalizable property set in the tool pane. EncodeJsString escapes it
 * before it is placed in a double-quoted script literal.
 */
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace SearchListWebPart
{
	public class SaveResultWebPart : System.Web.UI.WebControls.WebParts.WebPart
	{
		/// <summary>
		/// Empty by default, and Render writes nothing while it stays empty.
		/// </summary>
		private string srvurl = "";

		[Personalizable(),
		WebBrowsable(true),
		WebDisplayName("SaveResultWebPart"),
		WebDescription("To save the search result from the search result page in MOSS"),
		SPWebCategoryName("Customize Setting")]
		public string ServiceURL
		{
			get { return srvurl; }
			set { srvurl = value; }
		}

		public SaveResultWebPart()
		{
			this.ExportMode = WebPartExportMode.All;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (srvurl == "") return;
			string strRender = "";
			strRender += "<script >";
			strRender += "var serverurl=\"" + EncodeJsString(srvurl) + "\";";
			strRender += "var strValue = \"\";";
			strRender += "var strKeyword = \"\";";
			strRender += "var strtmp =\"\";";
			strRender += "var o=document.getElementById(\"SRST\");";
			strRender += "strtmp=o.innerText;";
			// Example: for "Results 1-10 of about 1,234. Your search", cutting through "about"
			// leaves " 1,234. Your search", so strValue becomes " 1,234" and then " 1234". If
			// "about" is at index 0 or absent, the text is cut through "of" instead.
			strRender += "if(strtmp.indexOf(\"about\")>0)";
			strRender += "{";
			strRender += "strtmp=strtmp.replace(strtmp.substring(0,strtmp.indexOf(\"about\")+5),\"\");";
			strRender += "} else {";
			strRender += "strtmp=strtmp.replace(strtmp.substring(0,strtmp.indexOf(\"of\")+2),\"\");";
			strRender += "}";
			strRender += "strValue=strtmp.substring(0,strtmp.indexOf(\". Your\"));";
			strRender += "strValue=strValue.replace(/,/g,\"\");";
			strRender += "for(i=0;i<document.all.tags(\"INPUT\").length;i++)";
			strRender += "{";
			// strvalue, in lower case, is a separate variable from strValue and holds the input's
			// name attribute.
			strRender += "     strvalue = document.all.tags(\"INPUT\")[i].attributes[\"name\"].value;";
			strRender += "	 if(strvalue.indexOf(\"InputKeywords\")!=-1)";
			strRender += "	 {";
			strRender += "     	  strKeyword = document.all.tags(\"INPUT\")[i].value;";
			strRender += "          break;";
			strRender += "     }";
			strRender += "}";
			strRender += "if(strKeyword!=\"\"&&strValue!=\"\")";
			strRender += "{";
			strRender += "    var a=null;";
			strRender += "    try";
			strRender += "    {";
			strRender += "        a=new ActiveXObject(\"Msxml2.XMLHTTP\")";
			strRender += "    }";
			strRender += "    catch(b)";
			strRender += "    {";
			strRender += "        try";
			strRender += "        {";
			strRender += "           a=new ActiveXObject(\"Microsoft.XMLHTTP\")";
			strRender += "        }";
			strRender += "        catch(c)";
			strRender += "        {";
			strRender += "            a=null";
			strRender += "        }";
			strRender += "     }";
			strRender += "     if(!a&&typeof XMLHttpRequest!=\"undefined\")a=new XMLHttpRequest;";
			strRender += "    var postdata=\"s=\"+strKeyword + \"##c=\" + strValue;";
			// The third argument false makes the request synchronous, so the script waits for it
			// to finish before the page goes on.
			strRender += "    a.open(\"POST\",serverurl+\"?cmdtype=s\",false);";
			strRender += "    a.send(postdata);";
			strRender += "}";
			strRender += "</script>";
			writer.Write(strRender);
		}

		private static string EncodeJsString(string value)
		{
			if (value == null) return "";
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
