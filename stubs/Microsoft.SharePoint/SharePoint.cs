// Stand-in for Microsoft.SharePoint.dll of SharePoint Server 2007, which can't be had here:
// only the members that SearchPlus calls. A site's ID is derived from its URL.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        private readonly Uri _url;

        public SPSite(string requestUrl)
        {
            // A malformed URL throws, as SharePoint does for a site it can't open.
            _url = new Uri(requestUrl, UriKind.Absolute);
        }

        public Guid ID
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(_url.AbsoluteUri.ToLowerInvariant())));
            }
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb();
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SPWebCategoryNameAttribute : Attribute
    {
        public SPWebCategoryNameAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    // Imported by the SearchListWebPart web parts; nothing of it is called.
    internal static class Namespace
    {
    }
}
