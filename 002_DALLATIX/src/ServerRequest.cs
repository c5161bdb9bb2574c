using System;
using System.Text;
using System.Net;
using System.Windows;

namespace DALLATIX
{
    internal class ServerRequest
    {
        private string username;
        private string password;
        private string domain;
        private WebClient wc;

        public ServerRequest()
        {
            wc = new WebClient();
            username = "";
            password = "";
            domain = "";
        }

        public ServerRequest(string user, string user_pw, string user_domain)
        {
            username = user;
            password = user_pw;
            domain = user_domain;
            wc = new WebClient();
            wc.Credentials = new NetworkCredential(username, password, domain);
        }

        public void SendServerRequestASync(string uri, DownloadDataCompletedEventHandler handler)
        {
                try
                {
                    // Each call adds the handler again to the same WebClient. Calling this
                    // repeatedly makes earlier handlers run for later requests as well.
                    wc.DownloadDataCompleted += handler;
                    wc.DownloadDataAsync(new Uri(uri));

                } catch(WebException e)
                {
                   Utils.X1MessageDlg(e.Message, ToLogic.GetTranslatedText("IDS_3001"), (uint)MessageBoxButton.OK | (uint)MessageBoxImage.Stop);
                }
        }

        public void CancelAsyncRequest()
        {
               wc.CancelAsync();
        }

        public bool SendServerRequest(string uri, out string response, out string error)
        {
            error = "";

            try
            {
                byte[] responseArray = wc.DownloadData(uri);
                // The body is decoded as ASCII, so any byte above 127 becomes '?'.
                response = Encoding.ASCII.GetString(responseArray);
            }
            catch (WebException e)
            {
                error = e.Message;
                response = "";
                return false;
            }

            return true;
        }

        public string Username
        {
            get { return username; }
        }

        public string Password
        {
            get { return password; }
        }

        public string Domain
        {
            get { return domain; }
        }
    }
}
