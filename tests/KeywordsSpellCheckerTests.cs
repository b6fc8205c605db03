using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Xunit;

namespace SearchPlus.Tests
{
    // Both "did you mean" web parts, KeywordsSpellChecker_CN and SearchPlusSolution, on the example site's search page.
    public class KeywordsSpellCheckerTests
    {
        internal static string Get(string query)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
                return web.DownloadString("http://127.0.0.1:8080/default.aspx" + query);
        }

        [Fact]
        public void BothWebPartsLinkEveryHomophoneOfTheQuery()
        {
            SearchPlusDatabaseTests.Refresh("背景", "20");
            SearchPlusDatabaseTests.Refresh("北京", "30");

            string page = Get("?k=北经");

            string links = "<BR><B>您是否要查询： </b><a href='http://127.0.0.1/default.aspx?k=%e5%8c%97%e4%ba%ac'>北京</a>&nbsp;<a href='http://127.0.0.1/default.aspx?k=%e8%83%8c%e6%99%af'>背景</a>&nbsp;";
            Assert.Contains(links, page);
            Assert.Contains(links.Replace('\'', '"'), page);
        }

        [Fact]
        public void NeitherWebPartWritesAnythingWithoutAQuery()
        {
            Assert.DoesNotContain("您是否要查询", Get(""));
            Assert.DoesNotContain("您是否要查询", Get("?k=%20"));
        }

        private static int StandInConnections()
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.LocalEndPoint.Port == 1433 && c.State == TcpState.Established);
        }

        private static void SearchPlus(string sql)
        {
            RefreshTopQueryKeywordsTests.Run("psql", "postgresql://searchplus:searchplus@127.0.0.1/SearchPlus -q -c \"" + sql + "\"");
        }

        [Fact]
        public void BothWebPartsShowASqlErrorAndGiveTheirConnectionBack()
        {
            SearchPlus("ALTER FUNCTION RootToWordPinYin RENAME TO RootToWordPinYinGone");
            try
            {
                int open = StandInConnections();
                for (int n = 0; n < 3; n++)
                    Assert.Contains("roottowordpinyin(k =&gt; text) does not exist", Get("?k=北京"));
                // One pooled connection serves both parts on every page.
                Assert.True(StandInConnections() - open <= 1);
            }
            finally
            {
                SearchPlus("ALTER FUNCTION RootToWordPinYinGone RENAME TO RootToWordPinYin");
            }
        }
    }
}
