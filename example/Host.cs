// Does the host's part for the web part, which SharePoint loads (it cannot be had here): runs Default.aspx,
// which holds the part, in Mono's ASP.NET runtime and prints the HTML that the page returns.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    public class Host : MarshalByRefObject
    {
        public string Process(string page)
        {
            var writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
            return writer.ToString();
        }

        static void Main()
        {
            var folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            Console.WriteLine(host.Process("Default.aspx"));
        }
    }
}
