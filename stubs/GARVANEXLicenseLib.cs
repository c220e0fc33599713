// Stand-in for the GARVANEX licence library: its COM types and the network licence service behind
// them are Windows-only and can't be had here. Only what VelneDex calls is here. The network
// service's server log is the text of the file named by GARVANEX_SERVER_LOG; with no such file
// the log is empty.
using System;
using System.IO;

namespace MitaLor.InteropAssemblies.GARVANEXLicenseLib
{
    public class LicenseServiceFactory
    {
        public LicenseService CreateNetwork(GARVANEXLicCurrency currency)
        {
            return new LicenseService();
        }
    }

    public class LicenseService
    {
        public LicenseLog ServerLog
        {
            get { return new LicenseLog(); }
        }
    }

    public class LicenseLog
    {
        public string Text
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GARVANEX_SERVER_LOG");
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }
    }
}
