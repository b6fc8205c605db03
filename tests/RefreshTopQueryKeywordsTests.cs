using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SearchPlus.Tests
{
    public class RefreshTopQueryKeywordsTests
    {
        internal static string Run(string file, params string[] args)
        {
            var start = new ProcessStartInfo(file, string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process p = Process.Start(start))
            {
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
    }
}
