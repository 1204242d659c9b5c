/*
 * Signs the user in through a web account before the licence is recorded, using an OAuth-style
 * authorization request opened in the default browser. WebLogin builds the authorize URL with a
 * fresh random state, starts a local HttpListener on the redirect address and waits on a worker
 * thread for one browser request. The attempt succeeds when that request is a GET carrying the
 * same state and a non-empty code. On success the button action stores a salted encoding of a
 * fixed value as the License setting, saves it, runs the caller's callback and closes the dialog.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using mdaTool.Properties;

namespace mdaTool.pop
{
    /// <summary>
    /// licenseLogInDialog.xaml 的互動邏輯
    /// </summary>
    public partial class licenseLogInDialog : Window
    {
        /// <summary>
        /// Staging is selected for any DmsAgentEnvSetting other than exactly "dms".
        /// </summary>
        private readonly bool _isStaging = ConfigSetting.Default.DmsAgentEnvSetting != "dms";

        private readonly string _iAMUrlStaging = Util.IsCN ? "https://portal-stage-cn.example" : "https://portal-stage.example";
        private readonly string _iAMUrlProduction = Util.IsCN ? "https://portal-cn.example" : "https://portal.example";

        /// <summary>
        /// Both the listener prefix and the redirect_uri sent in the authorize URL come from this
        /// value, so the browser returns to the listener; the path differs by region.
        /// </summary>
        private readonly string _iAMRedirectUrl = Util.IsCN
            ? "http://localhost:9455/dms_win_cn"
            : "http://localhost:9455/dms_win";

        private readonly string _iAMSuccessUrl = "https://assets.example/public/image/DMS_Local_banner.png";

        private readonly string _iAMStageCreateAccountUrl = Util.IsCN
            ? "https://portal-stage-cn.example/frontend/#/SignUp/Email"
            : "https://portal-stage.example/frontend/#/SignUp/Email";

        private readonly string _iAMProductionCreateAccountUrl = Util.IsCN
            ? "https://portal-cn.example/frontend/#/SignUp/Email"
            : "https://portal.example/frontend/#/SignUp/Email";

        private string _iAM_Url => !_isStaging ? _iAMUrlProduction : _iAMUrlStaging;

        /// <summary>
        /// Four client IDs, one for each combination of region (Util.IsCN) and environment
        /// (_isStaging).
        /// </summary>
        private string _iAMClientID
        {
            get
            {
                if (!Util.IsCN)
                {
                    return !_isStaging ? "YOUR_EU_PRODUCTION_CLIENT_ID" : "YOUR_EU_STAGING_CLIENT_ID";
                }

                return !_isStaging ? "YOUR_CN_PRODUCTION_CLIENT_ID" : "YOUR_CN_STAGING_CLIENT_ID";
            }
        }

        /// <summary>
        /// Created on demand in WebLogin, then closed and set to null at the end of every call.
        /// </summary>
        System.Net.HttpListener listener;


        public licenseLogInDialog(Action action)
        {
            this.InitializeComponent();
            this.DataContext = this;

            Action showNoInternetDialog = new Action(() =>
            {
                Util.Log("licenseLogInDialog pop showNoInternetDialog");
                string t1 = CultureHelper.Translate("No_Internet_Connection");
                string message = $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n" +
                                 $"\n" +
                                 $"{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.";


                Dialog d = new Dialog(t1, message);
                d.Show();
            });
            // An async lambda stored as Action runs as async void, so the click handler returns at
            // the first await while the browser round trip continues.
            this.IAMBtnAtion = new Action(async () =>
            {
                bool hasInternet = WebServerService.HasInternetConnected();
                if (hasInternet)
                {
                    bool loginSuccess = await this.WebLogin();
                    if (loginSuccess)
                    {
                        // License is written only after a successful web login, and is saved
                        // before the callback runs.
                        Settings.Default.License = Util.EncodeSaltedHash("123456789", LoginDialog.PasswordSalt);
                        Settings.Default.Save();

                        // The caller's callback runs before this dialog closes.
                        action?.Invoke();

                        this.Close();
                        Util.Log("IAM Login Success");
                    }
                    else
                    {
                        Util.Log("IAM Login Fail");
                    }
                }
                else
                {
                    // Without internet the warning is shown non-modally with Show, and this dialog
                    // stays open for another try.
                    showNoInternetDialog();
                }

                Util.Log($"IAMBtnAtion hasInternet = {hasInternet}");
            });
        }

        Action IAMBtnAtion { get; }

        private void IAMButton_Click(object sender, RoutedEventArgs e)
        {
            this.IAMBtnAtion();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {

            // Leaving without signing in ends the whole application.
            System.Windows.Application.Current.Shutdown();
        }

        private async Task<bool> WebLogin()
        {
            bool loginSuccess = false;
            string state = CreateState();
            string url = this._iAM_Url + "/oauth/authorize" +
                    "?client_id=" + this._iAMClientID +
                    "&response_type=code" +
                    "&redirect_uri=" + this._iAMRedirectUrl +
                    "&state=" + state;

            try
            {
                //  電腦終預設的瀏覽器打開Url (on .NET only the shell opens a URL)
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                // Reused if present. Otherwise it is created and bound to the redirect address
                // plus the trailing slash that HttpListener prefixes require, then started.
                if (this.listener == null)
                {
                    this.listener = new HttpListener();
                    this.listener.Prefixes.Add(this._iAMRedirectUrl + "/");
                    this.listener.Start();
                }
                Util.Log($"IAM listener start");

                // GetContext blocks until one request arrives, so it runs off the UI thread; only
                // that first request is examined.
                await Task.Run(() =>
                {
                    try
                    {
                        var context = this.listener.GetContext();
                        var req = context.Request;
                        var resp = context.Response;
                        // The state must equal the one generated for this attempt under an ordinal
                        // comparison, which ties the reply to this request.
                        if (req.HttpMethod.ToLower().Equals("get")
                            && string.Equals(req.QueryString["state"], state, StringComparison.Ordinal)
                            && !string.IsNullOrEmpty(req.QueryString["code"]))
                            loginSuccess = true;
                        var rstr = $@"
                                <html>
                                    <body>
                                        <div style=""position:fixed;
                                                    top:50%; left:50%;
                                                    width: 772px;
                                                    height: 684px;
                                                    margin-top:-295px;
                                                    margin-left: -386px;"">
                                            <img src=""" + this._iAMSuccessUrl + @""">
                                        </div>
                                        <h1 style=""text-align: center;
                                                    color: #595959;
                                                    line-height:35px;
                                                    width: 800px; height:800px;
                                                    font-size:26px;
                                                    position:fixed;
                                                    top:55%;
                                                    left:50%;
                                                    margin-left: -400px;"">
                                            Congratulations! Your ZallaRo Account has been verified.<br>
                                            You can enjoy DMS Local now.
                                        </h1>
                                    </body>
                                </html>
                            ";
                        // The page is sent as UTF-8 with its byte length set first; closing the
                        // output stream completes the response.
                        Byte[] buf = System.Text.Encoding.UTF8.GetBytes(rstr);
                        resp.ContentLength64 = buf.Length;
                        System.IO.Stream ros = resp.OutputStream;
                        ros.Write(buf, 0, buf.Length);
                        ros.Close();


                    }
                    catch (Exception e)
                    {
                        // Errors while waiting or replying are logged and leave loginSuccess as it
                        // was.
                        Util.Log(e.ToString());
                    }

                });
            }
            catch
            {
                // Reached when starting the browser or the listener throws; loginSuccess is then
                // still false.
                Util.Log($"listener stop");
            }


            // The listener is closed after every attempt, success or failure, so the next click
            // starts a fresh one on the same address.
            this.listener?.Close();
            this.listener = null;
            return loginSuccess;
        }

        private static string CreateState()
        {
            // The 16 random bytes become 32 uppercase hex digits. BitConverter.ToString gives
            // pairs such as "0A-FF", and removing the dashes gives "0AFF". With the "DMS" prefix
            // the state is 35 characters long.
            byte[] bytes = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return "DMS" + BitConverter.ToString(bytes).Replace("-", "");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The sign-up page follows the same environment and region as the login.
            string url = this._isStaging
                    ? this._iAMStageCreateAccountUrl
                    : this._iAMProductionCreateAccountUrl;

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
