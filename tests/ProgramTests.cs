/*
 * Runs the built program under Mono in a child process whose HOME, MONO_REGISTRY_PATH and
 * server-log variable point at this instance's temp folders and temp file. Each test first writes
 * registry values and log text there, then checks the exit code and the file uploaded over FTP,
 * named from the company and the machine name. xUnit builds a new instance per test, so each test
 * gets fresh folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using Xunit;

namespace VelneDex.Tests
{
    /// <summary>
    /// Runs the built program under Mono as a user does, each run with its own registry, against the
    /// FTP server that ftp.mitalor.example points at.
    /// </summary>
    public class ProgramTests
    {
        readonly string home = NewFolder();
        readonly string machineRegistry = NewFolder();
        /// <summary>
        /// GetTempFileName creates the file empty, and EmptyLogUploadsNothing relies on that
        /// because it never writes the log.
        /// </summary>
        readonly string log = Path.GetTempFileName();

        static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a string value the way Mono keeps its file registry.</summary>
        static void SetRegistryValue(string root, string key, string name, string value)
        {
            // Each slash in the key becomes a folder level under root, and values.xml there holds
            // the value; rewriting it replaces any earlier value under that key.
            string folder = Path.Combine(root, key.ToLowerInvariant());
            Directory.CreateDirectory(folder);
            // Only the value is escaped, so text containing & or < still gives valid XML; the name
            // is inserted as is.
            File.WriteAllText(Path.Combine(folder, "values.xml"), string.Format(
                "<values><value name=\"{0}\" type=\"string\">{1}</value></values>", name, SecurityElement.Escape(value)));
        }

        void SetCompanies(string contact, string registeredOrganization)
        {
            // Null writes nothing, leaving the value absent, while an empty string writes an empty
            // value; the theory tests both cases.
            if (contact != null)
                SetRegistryValue(Path.Combine(home, ".mono/registry/CurrentUser"), "software/garvanex/licensing/contact", "Company", contact);
            if (registeredOrganization != null)
                SetRegistryValue(Path.Combine(machineRegistry, "LocalMachine"), "software/microsoft/windows nt/currentversion", "RegisteredOrganization", registeredOrganization);
        }

        int RunProgram()
        {
            // The path is quoted so a base directory containing spaces stays one argument.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelneDex.exe") + "\"");
            // EnvironmentVariables only reach the child when the shell is not used.
            start.UseShellExecute = false;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = machineRegistry;
            start.EnvironmentVariables["GARVANEX_SERVER_LOG"] = log;
            using (Process process = Process.Start(start))
            {
                // There is no timeout, so a program that hangs also hangs the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static WebResponse Ftp(string method, string name)
        {
            var request = (FtpWebRequest)WebRequest.Create("ftp://ftp.mitalor.example/" + name);
            request.Method = method;
            request.Credentials = new NetworkCredential("YOUR_FTP_USERNAME", "YOUR_FTP_PASSWORD");
            return request.GetResponse();
        }

        static string Download(string name)
        {
            using (WebResponse response = Ftp(WebRequestMethods.Ftp.DownloadFile, name))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        static void DeleteUpload(string name)
        {
            // A failed delete, such as when no such file exists yet, is ignored so the test can go
            // on with a clean slate.
            try { Ftp(WebRequestMethods.Ftp.DeleteFile, name).Close(); }
            catch (WebException) { }
        }

        [Fact]
        public void UploadsTheWholeLogUnderCompanyAndMachine()
        {
            // A fresh GUID makes the upload name unique, so no earlier upload can satisfy the
            // download.
            string company = Guid.NewGuid().ToString("N");
            SetCompanies("Acme, Inc. " + company, null);
            File.WriteAllText(log, "licence granted\nlicence returned\nlicence denied\n");

            Assert.Equal(0, RunProgram());

            // The contact "Acme, Inc. " plus a GUID such as 1f2e is expected to become
            // Acme_Inc_1f2e: the comma and period are dropped and spaces turn into underscores.
            string name = string.Format("Acme_Inc_{0}_{1}", company, Environment.MachineName);
            Assert.Equal("licence granted\nlicence returned\nlicence denied\n", Download(name));
        }

        [Theory]
        [InlineData("Contact Co", "Registered Co", "Contact_Co")]
        [InlineData("", "Registered Co", "Registered_Co")]
        [InlineData(null, "Registered Co", "Registered_Co")]
        [InlineData(null, null, "Unknown")]
        public void CompanyFallsBackToRegisteredOrganizationThenUnknown(string contact, string registeredOrganization, string company)
        {
            // Theory names are fixed, so any earlier upload is deleted first; otherwise a leftover
            // file could pass the download check.
            string name = company + "_" + Environment.MachineName;
            DeleteUpload(name);
            SetCompanies(contact, registeredOrganization);
            File.WriteAllText(log, "licence granted\n");

            Assert.Equal(0, RunProgram());

            Assert.Equal("licence granted\n", Download(name));
        }

        [Fact]
        public void EmptyLogUploadsNothing()
        {
            string company = Guid.NewGuid().ToString("N");
            SetCompanies(company, null);

            Assert.Equal(0, RunProgram());

            // Downloading a file that does not exist throws, which shows that nothing was
            // uploaded.
            Assert.Throws<WebException>(() => Download(company + "_" + Environment.MachineName));
        }

        [Fact]
        public void RefusedUploadFailsTheRun()
        {
            string company = Guid.NewGuid().ToString("N");
            string name = company + "_" + Environment.MachineName;
            SetCompanies(company, null);
            File.WriteAllText(log, "licence granted\n");
            // The server refuses to store a file where a folder of that name stands.
            Ftp(WebRequestMethods.Ftp.MakeDirectory, name).Close();
            try
            {
                Assert.NotEqual(0, RunProgram());
            }
            finally
            {
                // The folder is removed even if the assertion fails, so later runs can upload
                // under that name.
                Ftp(WebRequestMethods.Ftp.RemoveDirectory, name).Close();
            }
        }
    }
}
