/*
 * Builds a name from the registered organization and the machine name, reads the server log text
 * from a network license service, and uploads that text over FTP under the cleaned name. Main
 * builds the name first. UploadLicenseLog fetches the log and forms the URL, and UploadText
 * performs the transfer, reporting progress on the console and returning whether a response was
 * received.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using MitaLor.InteropAssemblies.GARVANEXLicenseLib;
using Microsoft.Win32;
using System.Net;
using System.IO;

namespace VelneDex
{
    class Program
    {
        static string GetCompanyName()
        {
            // First, look in the GARVANEX Licensing organization.
            String organization = (String)Registry.GetValue("HKEY_CURRENT_USER\\Software\\GARVANEX\\Licensing\\Contact", "Company", "");
            // Registry.GetValue returns null when the key is missing and the empty default when
            // only the value is missing, so both cases fall through to the next source.
            if (organization == null || organization == "")
            {
                // Then, try the Windows registered owner.
                organization = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion", "RegisteredOrganization", "");
            }
            if (organization == null || organization == "")
            {
                organization = "Unknown";
            }
            return organization;
        }

        static string GetMachineName()
        {
            return Environment.MachineName;
        }

        static string StringToUri(String text)
        {
            // The whole joined name is cleaned, and the underscore between company and machine
            // survives both steps; for example "Acme, Inc._PC1" becomes "Acme Inc_PC1" here and
            // "Acme_Inc_PC1" after the next line.
            text = Regex.Replace(text, "[\\.\\/,:;\t\r\n\"'\\?]", "");   // Remove dots, commas, semi-colons, quotes, question marks.
            return text.Replace(" ", "_");                              // Convert spaces to underscores.
        }

        static bool UploadLicenseLog(String targetName)
        {
            string username = "YOUR_FTP_USERNAME";
            string password = "YOUR_FTP_PASSWORD";

            LicenseServiceFactory serviceFactory = new LicenseServiceFactory();
	        // The product currency is passed to the factory, and the resulting service's server
	        // log text is what gets uploaded.
	        LicenseService service = serviceFactory.CreateNetwork(GARVANEXLicCurrency.GARVANEXLicCurrencyProduct);
            String text = service.ServerLog.Text;

            // Url for uploading new files.
            String address = string.Format("ftp://ftp.mitalor.example/{0}", StringToUri(targetName));
            return UploadText(address, username, password, text);
        }

        static bool UploadText(string address, string username, string password, string text)
        {
            bool result = false;

            Console.WriteLine("Connecting to server...");

            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(address);
            request.Method = WebRequestMethods.Ftp.UploadFile;

            request.Credentials = new NetworkCredential(username, password);

            // Copy the contents of the file to the request stream.
            byte[] fileContents = Encoding.UTF8.GetBytes(text);

            // An empty log gives an empty byte array, so no request is sent and false is returned.
            if (fileContents != null && fileContents.Length > 0)
            {
                // ContentLength is the UTF-8 byte count, not the string length, since multi-byte
                // characters make the two differ.
                request.ContentLength = fileContents.Length;

                Stream requestStream = request.GetRequestStream();
                try
                {
                    Console.WriteLine("Uploading file...");

                    // Write to the request stream.
                    requestStream.Write(fileContents, 0, fileContents.Length);
                    // Closing the stream finishes the upload body before GetResponse waits for the
                    // server's reply.
                    requestStream.Close();

                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    try
                    {
                        Console.WriteLine("Upload complete, status {0}", response.StatusDescription);
                        result = true;

                    }
                    finally
                    {
                        if (response != null)
                            response.Close();
                    }
                }
                finally
                {
                    if (requestStream != null)
                        requestStream.Close();
                }
            }

            return result;
        }

        static void Main(string[] args)
        {
            // Figure out what we should name the file on the Web site.
            String targetName = string.Format("{0}_{1}", GetCompanyName(), GetMachineName());

            // Main ends once the upload attempt returns, and its result does not change the exit
            // code.
            UploadLicenseLog(targetName);
        }
    }
}
