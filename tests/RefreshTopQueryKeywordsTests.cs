using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SearchPlus.Tests
{
    public class RefreshTopQueryKeywordsTests
    {
        internal static string Run(string file, string args, string input = "")
        {
            var start = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        private static string RefreshTopQueryKeywords(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RefreshTopQueryKeywords.exe");
            return Run("mono", exe + " " + string.Join(" ", args));
        }

        [Fact]
        public void PrintsUsageForNoArgumentOrTwo()
        {
            string usage = "One SiteCollection url was needed.\nExample:\n\tRefreshTopQueryKeywords http://moss\n";
            Assert.Equal(usage, RefreshTopQueryKeywords());
            Assert.Equal(usage, RefreshTopQueryKeywords("http://moss", "http://other"));
        }

        // Replaces the SSP query log with these queries, one a line.
        private static void LogQueries(string queries)
        {
            Run("psql", "postgresql://searchplus:searchplus@127.0.0.1/SharedServices1_Search_DB -q -c \"DELETE FROM QueryLog\" -c \"\\copy QueryLog (QueryString) FROM STDIN\"", queries);
        }

        [Fact]
        public void RefreshesTheTopQueriesIntoSearchPlus()
        {
            LogQueries("背景\n北京\n北京\n背景\n北京\n");
            Assert.Equal("北京\t3\nRefresh it......\n背景\t2\nRefresh it......\n", RefreshTopQueryKeywords("http://moss"));
            Assert.Equal(new[] { "北京", "背景" }, SearchPlusDatabaseTests.RootToWordPinYin("SearchPlus", "北经"));

            // Run again with more logged: the counts are updated and nothing is added twice.
            LogQueries("背景\n北京\n背景\n背景\n");
            Assert.Equal("背景\t3\nRefresh it......\n北京\t1\nRefresh it......\n", RefreshTopQueryKeywords("http://moss"));
            Assert.Equal(new[] { "背景", "北京" }, SearchPlusDatabaseTests.RootToWordPinYin("SearchPlus", "北经"));
        }
    }
}
