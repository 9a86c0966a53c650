using System.IO;
using System.Xml.Linq;
using ATV32SystemServices.Loader;
using HostStandIn;

namespace ATV32SystemServices.Tests
{
    /// <summary>
    /// Builds the host around the plug-in on the sample drive, or on a changed copy of it.
    /// </summary>
    public static class TestHost
    {
        public static XDocument SampleDrive()
        {
            return XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "SampleDrive.xml"));
        }

        public static Host Build(XDocument drive = null, bool projectExists = true, string answers = "")
        {
            string file = Path.GetTempFileName();
            (drive ?? SampleDrive()).Save(file);
            Host host = Host.Build(typeof(LoaderGetProtocolID).Assembly, file, projectExists, new StringReader(answers), new StringWriter());
            File.Delete(file);
            return host;
        }
    }
}
