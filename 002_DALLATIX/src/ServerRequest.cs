/*
 * Wraps one WebClient for downloads, with network credentials set once if the three-argument
 * constructor is used. SendServerRequest blocks and returns the body decoded as UTF-8; a
 * WebException becomes false plus its message. SendServerRequestASync starts a download and calls
 * the given handler when it completes, and CancelAsyncRequest cancels it. All requests share the
 * same WebClient, so an async request should finish or be cancelled before another starts on the
 * same instance.
 */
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
            // Credentials are left unset here, so requests carry no explicit credentials.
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
                    // The handler is attached for this request only and detaches itself
                    // once the request completes.
                    DownloadDataCompletedEventHandler wrapper = null;
                    // The wrapper is declared first and assigned afterwards, so the lambda can
                    // refer to itself when unsubscribing.
                    wrapper = (sender, args) =>
                    {
                        wc.DownloadDataCompleted -= wrapper;
                        handler(sender, args);
                    };
                    wc.DownloadDataCompleted += wrapper;
                    wc.DownloadDataAsync(new Uri(uri));

                } catch(WebException e)
                {
                   // This catch covers errors raised while starting the request; failures during
                   // the download reach the handler through args.Error instead.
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
                // The body is decoded as UTF-8, which also covers plain ASCII replies.
                response = Encoding.UTF8.GetString(responseArray);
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
