using System.IO;
using System.Net;
using System.Text;
using System.Web.UI;
using Xunit;

namespace SearchPlus.Tests
{
    // The backend service of SearchListWebPart and SaveResultWebPart on the example site, and their scripts.
    public class SearchListServiceTests
    {
        private static string Post(string cmdtype, string body)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
                return web.UploadString("http://127.0.0.1:8080/SearchList.ashx?cmdtype=" + cmdtype, body);
        }

        [Fact]
        public void ASavedResultCountShowsInTheNextList()
        {
            SearchPlusDatabaseTests.Refresh("北京", "30");
            SearchPlusDatabaseTests.Refresh("北海", "40");

            Post("s", "s=北京##c= 1234");

            Assert.Equal("Da([\"北\",[\"北海\",\"北京\"],[0,1234]])", Post("l", "%E5%8C%97"));
        }

        [Fact]
        public void AListWithNoMatchEchoesTheTypedTextJsEncoded()
        {
            Assert.Equal("Da([\"zz\\u0022\",[],[]])", Post("l", "zz%22"));
        }

        private static string Render(Control part)
        {
            var text = new StringWriter();
            part.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        [Fact]
        public void BothScriptsCarryTheServiceUrlJsEncodedAndNothingRendersWithoutIt()
        {
            var list = new SearchListWebPart.SearchListWebPart();
            var save = new SearchListWebPart.SaveResultWebPart();
            Assert.Equal("", Render(list));
            Assert.Equal("", Render(save));

            list.ServiceURL = save.ServiceURL = "/a\"b'</script>";
            string serverUrl = "var serverurl=\"/a\\u0022b\\u0027\\u003c/script\\u003e\";";
            Assert.Contains(serverUrl, Render(list));
            Assert.Contains(serverUrl, Render(save));
        }
    }
}
