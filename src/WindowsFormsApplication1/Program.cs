/*
 * Starts the program by getting an access token for a fixed site through
 * SharePointOperstions.getAccessToken and passing it to SharePointContextUser.Login. Any exception
 * from either call is printed to the console, after which Main returns.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RestSharp;
using SharePointPOC.Controllers.Oauth;
using SharePointOnlineConnector;

using SharePointPOC.Controllers;
using System.Linq.Expressions;

namespace WindowsFormsApplication1
{
    static class Program
    {
        private static string _clientId = "YOUR_CLIENT_ID";
        private static string _storedRefreshToken = null;
        private static DateTime _tokenExpiration;
        private static CodeGrantOauth _tokens = null;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                string site = "https://contoso.sharepoint.example/sites/site1/";
                string access_token = SharePointOperstions.getAccessToken(site);
                // Runs only when getAccessToken returned without throwing.
                SharePointContextUser.Login(access_token);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("\n" + ex.Message);
            }

        }
    }
}
