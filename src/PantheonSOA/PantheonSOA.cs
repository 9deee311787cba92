/*
 * Runs a chained login against a JSON web service. Authenticate checks the inputs and posts Meet
 * or MeetCute. Each completion handler then starts the next request (Greet, ExchangeName,
 * ExchangeCredentials, GetServerList), but only when the previous reply has Code 1. The steps
 * share state through fields: the login id from the first reply, the public key from Greet that
 * RSA-encrypts the account name and password, and per-step flags that gate later requests. Results
 * go to the caller by invoking Finished with one shared _outbound args object, never as a return
 * value from Authenticate.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PantheonSOA
{
    /// <summary>
    /// Signature of the single handler that receives the outcome of a login run.
    /// </summary>
    public delegate void LoginFinishedEventHandler(object sender, LoginFinishedEventArgs e);

    public class Connectivity
    {
        /// <summary>
        /// Default base address; only the constructors that take a baseAddress replace it.
        /// </summary>
        private readonly string _baseAddress = "https://localhost:44334/";
        private readonly string _serviceName = "";
        public string GetAddressAndService { get { return this._baseAddress + ((this._serviceName != null && this._serviceName.Length > 0) ? "//" + this._serviceName : ""); } }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string MACAddress { get; set; }
        public string DeviceIdentifier { get; set; }
        public string ClientVersion { get; set; }
        /// <summary>
        /// Cleared at the start of every Authenticate call and set only by the GetServerList
        /// completion handler when the reply body is non-empty.
        /// </summary>
        public PWSServerList[] ServerList { get; private set; }
        
        /// <summary>
        /// Public key text taken from the Greet reply's Value. ExchangeNameAsync and
        /// ExchangeCredentialsAsync use it to encrypt the account name and password before sending.
        /// </summary>
        private string _publicKey = String.Empty;
        /// <summary>
        /// Set from the Value of the Meet or MeetCute reply and sent as LoginGuid to Greet,
        /// ExchangeName and ExchangeCredentials.
        /// </summary>
        public string LoginID = String.Empty;
        /// <summary>
        /// Set from the ExchangeCredentials reply's Value. GetServerListAsync sends it, and only
        /// runs when it is longer than 2 characters.
        /// </summary>
        public string GameSessionGUID { get; private set; } = String.Empty;
        /// <summary>
        /// One args object that each step fills in and passes to Finished. Authenticate replaces it
        /// so fields from an earlier run do not leak into the next one.
        /// </summary>
        private LoginFinishedEventArgs _outbound = new LoginFinishedEventArgs();
        public event LoginFinishedEventHandler Finished;

        /// <summary>
        /// Holds failures produced locally rather than by the server; Code -1 marks them and Value
        /// names the step. It is not reset between runs.
        /// </summary>
        private PWSReturnValue _loginState = new PWSReturnValue();

        /// <summary>
        /// Per-step success flags, set by the completion handlers. The request methods check them,
        /// so a later step called out of order returns false without sending anything.
        /// </summary>
        private bool _meetAsyncSuccess = false;
        private bool _greetAsyncSuccess = false;
        private bool _exchangeNameAsyncSuccess = false;
        private bool _exchangeCredentialsAsyncSuccess = false;


        public Connectivity(LoginFinishedEventHandler handler)
        {
            // ServicePointManager is static, so this callback applies to every request in the
            // process that goes through it, not just to this instance.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            // A null handler is rejected here because the steps invoke Finished directly, with no
            // null check.
            this.Finished = handler ?? throw new Exception(@"You must provide a valid LoginFinishedEventHandler");
        }
        public Connectivity(LoginFinishedEventHandler handler, bool bypassSSL) : this(handler) { if (bypassSSL) { ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback; } }
        /// <summary>
        /// The base and service are assigned after the chained constructor runs, so they override
        /// the defaults; readonly fields may still be set inside a constructor.
        /// </summary>
        public Connectivity(string baseAddress, string serviceName, LoginFinishedEventHandler handler) : this(handler) { this._baseAddress = baseAddress; this._serviceName = serviceName; }
        public Connectivity(string baseAddress, string serviceName, LoginFinishedEventHandler handler, bool bypassSSL) : this(handler, bypassSSL) { this._baseAddress = baseAddress; this._serviceName = serviceName; }

        /// <summary>
        /// Starts the chain and returns at once. The result arrives later through Finished, from
        /// the completion handler of whichever step ends the run.
        /// </summary>
        public void Authenticate()
        {
            // Clears results from a previous run so a failed run does not expose an old server
            // list or session.
            this._outbound = new LoginFinishedEventArgs();
            this.ServerList = null;
            this.GameSessionGUID = null;

            // Each of the four inputs must be at least 2 characters long; null counts as empty.
            // Otherwise the failure is reported through Finished and no request is sent.
            if ((this.UserName ?? "").Length < 2 || (this.Password ?? "").Length < 2 | (this.MACAddress ?? "").Length < 2 | (this.DeviceIdentifier ?? "").Length < 2)
            {
                this._loginState.Code = -1;
                this._loginState.Value = "Authenticate";
                this._loginState.Message = "Insufficient input length.  Please contact Customer Support.";

                this._outbound.StatusCode = this._loginState.Code;
                this._outbound.Success = false;
                this._outbound.StatusMessage = this._loginState.Message;
                this._outbound.Data = this._loginState;
                this.Finished(this, this._outbound);
                return;
            }

            // A ClientVersion of 6 or more characters selects MeetCute, which also sends the
            // version. For example, "1.2.3" (5 characters) or null falls back to plain Meet.
            if (this.ClientVersion != null && this.ClientVersion.Length >= 6) { this.MeetCuteAsync(this.MACAddress, this.DeviceIdentifier, this.ClientVersion); }
            else { this.MeetAsync(this.MACAddress, this.DeviceIdentifier); }
        }

        /// <summary>
        /// Stores the inputs and runs the parameterless Authenticate. Any ClientVersion set earlier
        /// is kept and still chooses between Meet and MeetCute.
        /// </summary>
        public void Authenticate(string username, string password, string macaddress, string deviceidentifier)
        {
            this.UserName = username;
            this.Password = password;
            this.MACAddress = macaddress;
            this.DeviceIdentifier = deviceidentifier;

            this.Authenticate();
        }

        /// <summary>
        /// Same as the four-argument overload, but also replaces ClientVersion before starting.
        /// </summary>
        public void Authenticate(string username, string password, string macaddress, string deviceidentifier, string clientversion)
        {
            this.UserName = username;
            this.Password = password;
            this.MACAddress = macaddress;
            this.DeviceIdentifier = deviceidentifier;
            this.ClientVersion = clientversion;

            this.Authenticate();
        }

        /// <summary>
        /// Raises Finished only if a handler is attached.
        /// </summary>
        protected virtual void OnFinished(LoginFinishedEventArgs e)
        {
            Finished?.Invoke(this, e);
        }

        /// <summary>
        /// Accepts when there are no policy errors. Rejects a missing certificate or a name
        /// mismatch. For chain errors, rejects only when some chain status other than NoError is
        /// present, apart from the two revocation statuses skipped below.
        /// </summary>
        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None) return true;

            bool success = true;
            string errmessage = "The server could not be validated for the following reason(s):\r\n";

            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                errmessage += "\r\n    -The server did not present a certificate.\r\n";
                success = false;
            }
            else
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    errmessage += "\r\n    -The certificate name does not match the authenticated name.\r\n";
                    success = false;
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    foreach (X509ChainStatus item in chain.ChainStatus)
                    {
                        // An unknown or offline revocation result alone does not fail validation;
                        // every other non-NoError status does.
                        if (item.Status == X509ChainStatusFlags.RevocationStatusUnknown || item.Status == X509ChainStatusFlags.OfflineRevocation) continue;
                        if (item.Status != X509ChainStatusFlags.NoError)
                        {
                            errmessage += "\r\n    -" + item.StatusInformation;
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Builds a client that sends and accepts JSON, with BaseAddress set from
        /// GetAddressAndService. It returns null on any exception, and each caller turns that null
        /// into an exception so its own catch reports the failure.
        /// </summary>
        private WebClient GetWebClient()
        {
            try
            {
                WebClient webClient = new WebClient();

                webClient.Headers.Add("Content-Type", "application/json");
                webClient.Headers[HttpRequestHeader.Accept] = "application/json";
                webClient.BaseAddress = this.GetAddressAndService;

                return webClient;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the device identity to the Meet endpoint. True only means the request was started.
        /// The reply is handled by Client_MeetAsyncCompleted, which continues the chain.
        /// </summary>
        public bool MeetAsync(string MACAddress, string DeviceIdentifier)
        {
            bool success = false;
            int action = 0;
            try
            {
                string stringData = JsonConvert.SerializeObject(new { MACAddress = MACAddress, DeviceIdentifier = DeviceIdentifier, Action = action });

                using (WebClient client = this.GetWebClient())
                {
                    // Throwing here sends a missing client through the catch below, so the failure
                    // still reaches Finished.
                    if (client == null) { throw new Exception("WebClient is NULL"); }
                    client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_MeetAsyncCompleted);
                    client.UploadStringAsync(new Uri($"{client.BaseAddress}//Meet"), "POST", stringData);
                }

                success = true;
            }
            catch (Exception)
            {
                // A local failure to send is reported through Finished as Code -1, with Value
                // naming the step.
                success = false;

                this._loginState.Code = -1;
                this._loginState.Value = "Meet";
                this._loginState.Message = "Failure to negotiate security context.  Please contact Customer Support.";

                this._outbound.StatusCode = this._loginState.Code;
                this._outbound.Success = false;
                this._outbound.StatusMessage = this._loginState.Message;
                this._outbound.Data = this._loginState;
                this.Finished(this, this._outbound);
            }

            return success;
        }
        /// <summary>
        /// Requires a successful Meet or MeetCute; otherwise returns false and reports nothing. The
        /// reply goes to Client_GreetAsyncCompleted.
        /// </summary>
        public bool GreetAsync(string LoginGuid)
        {
            bool success = false;

            if (this._meetAsyncSuccess)
            {
                try
                {
                    string stringData = JsonConvert.SerializeObject(new { LoginGuid = LoginGuid });

                    using (WebClient client = this.GetWebClient())
                    {
                        if (client == null) { throw new Exception("WebClient is NULL"); }
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_GreetAsyncCompleted);
                        client.UploadStringAsync(new Uri($"{client.BaseAddress}//Greet"), "POST", stringData);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    success = false;

                    this._loginState.Code = -1;
                    this._loginState.Value = "Greet";
                    this._loginState.Message = "Failure to acquire security context.  Please contact Customer Support.";

                    this._outbound.StatusCode = this._loginState.Code;
                    this._outbound.Success = false;
                    this._outbound.StatusMessage = this._loginState.Message;
                    this._outbound.Data = this._loginState;
                    this.Finished(this, this._outbound);
                }
            }

            return success;
        }
        /// <summary>
        /// Encrypts the account name with the key from Greet before posting. An exception from
        /// encryption or from sending is reported as an invalid username or password.
        /// </summary>
        public bool ExchangeNameAsync(string LoginGuid, string AccountName)
        {
            bool success = false;

            if (this._meetAsyncSuccess && this._greetAsyncSuccess)
            {
                try
                {
                    AccountName = RSAEncryptor.EncryptText(AccountName, this._publicKey);
                    string stringData = JsonConvert.SerializeObject(new { LoginGuid = LoginGuid, AccountName = AccountName });

                    using (WebClient client = this.GetWebClient())
                    {
                        if (client == null) { throw new Exception("WebClient is NULL"); }
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_ExchangeNameAsyncCompleted);
                        client.UploadStringAsync(new Uri($"{client.BaseAddress}//ExchangeName"), "POST", stringData);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    success = false;

                    this._loginState.Code = -1;
                    this._loginState.Value = "Account";
                    this._loginState.Message = "Invalid username or password.";

                    this._outbound.StatusCode = this._loginState.Code;
                    this._outbound.Success = false;
                    this._outbound.StatusMessage = this._loginState.Message;
                    this._outbound.Data = this._loginState;
                    this.Finished(this, this._outbound);
                }

            }

            return success;
        }
        /// <summary>
        /// Encrypts and posts the password the same way as ExchangeNameAsync. It is gated on the
        /// Meet and Greet flags only; the chain calls it from the ExchangeName completion handler.
        /// </summary>
        public bool ExchangeCredentialsAsync(string LoginGuid, string Password)
        {
            bool success = false;

            if (this._meetAsyncSuccess && this._greetAsyncSuccess)
            {
                try
                {
                    Password = RSAEncryptor.EncryptText(Password, this._publicKey);
                    string stringData = JsonConvert.SerializeObject(new { LoginGuid = LoginGuid, Password = Password });

                    using (WebClient client = this.GetWebClient())
                    {
                        if (client == null) { throw new Exception("WebClient is NULL"); }
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_ExchangeCredentialsAsyncCompleted);
                        client.UploadStringAsync(new Uri($"{client.BaseAddress}//ExchangeCredentials"), "POST", stringData);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    success = false;

                    this._loginState.Code = -1;
                    this._loginState.Value = "Account";
                    this._loginState.Message = "Invalid username or password.";

                    this._outbound.StatusCode = this._loginState.Code;
                    this._outbound.Success = false;
                    this._outbound.StatusMessage = this._loginState.Message;
                    this._outbound.Data = this._loginState;
                    this.Finished(this, this._outbound);
                }

            }

            return success;
        }

        /// <summary>
        /// Same as MeetAsync, but also sends ClientVersion to the MeetCute endpoint; the reply goes
        /// to Client_MeetCuteAsyncCompleted.
        /// </summary>
        public bool MeetCuteAsync(string MACAddress, string DeviceIdentifier, string ClientVersion)
        {
            bool success = false;
            int action = 0;
            try
            {
                string stringData = JsonConvert.SerializeObject(new { MACAddress = MACAddress, DeviceIdentifier = DeviceIdentifier, ClientVersion = ClientVersion, Action = action });

                using (WebClient client = this.GetWebClient())
                {
                    if (client == null) { throw new Exception("WebClient is NULL"); }
                    client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_MeetCuteAsyncCompleted);
                    client.UploadStringAsync(new Uri($"{client.BaseAddress}//MeetCute"), "POST", stringData);
                }

                success = true;
            }
            catch (Exception)
            {
                success = false;

                this._loginState.Code = -1;
                this._loginState.Value = "MeetCute";
                this._loginState.Message = "Failure to negotiate security context.  Please contact Customer Support.";

                this._outbound.StatusCode = this._loginState.Code;
                this._outbound.Success = false;
                this._outbound.StatusMessage = this._loginState.Message;
                this._outbound.Data = this._loginState;
                this.Finished(this, this._outbound);
            }

            return success;
        }
        /// <summary>
        /// Runs only after all four earlier steps succeeded and a session id longer than 2
        /// characters was received; otherwise returns false without calling Finished.
        /// </summary>
        public bool GetServerListAsync()
        {
            bool success = false;

            if (this._meetAsyncSuccess && this._greetAsyncSuccess && this._exchangeNameAsyncSuccess && this._exchangeCredentialsAsyncSuccess && this.GameSessionGUID.Length > 2)
            {
                try
                {
                    string stringData = JsonConvert.SerializeObject(new { LoginGuid = this.GameSessionGUID });

                    using (WebClient client = this.GetWebClient())
                    {
                        if (client == null) { throw new Exception("WebClient is NULL"); }
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(Client_GetServerListAsyncCompleted);
                        client.UploadStringAsync(new Uri($"{client.BaseAddress}//GetServerList"), "POST", stringData);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    success = false;

                    this._loginState.Code = -1;
                    this._loginState.Value = "Server";
                    this._loginState.Message = "Invalid server list.";

                    this._outbound.StatusCode = this._loginState.Code;
                    this._outbound.Success = false;
                    this._outbound.StatusMessage = this._loginState.Message;
                    this._outbound.Data = this._loginState;
                    this.Finished(this, this._outbound);
                }
            }

            return success;
        }

        /// <summary>
        /// A request that failed (no connection, an HTTP error status) has no Result; it is read
        /// as Code -1 with the error's message.
        /// </summary>
        private static PWSReturnValue ReadReturnValue(UploadStringCompletedEventArgs e)
        {
            return e.Error != null ? new PWSReturnValue { Code = -1, Message = e.Error.Message } : JsonConvert.DeserializeObject<PWSReturnValue>(e.Result);
        }

        // Event Handlers
        private void Client_MeetAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // Code 1 means the server accepted the device, and Value carries the login id that
            // Greet needs.
            PWSReturnValue backData = ReadReturnValue(e);
            if (backData.Code == 1)
            {
                this._meetAsyncSuccess = true;
                this.LoginID = backData.Value;
                this.GreetAsync(this.LoginID);
            }
            else
            {
                this._meetAsyncSuccess = false;

                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = false;
                this._outbound.Data = backData;
                // Code -1 also covers transport failures from ReadReturnValue, so the message
                // shown is a generic network text instead of the error text.
                if (backData.Code == -1)
                {
                    this._outbound.StatusMessage = "Connection Error (Network)";
                }
                else
                {
                    this._outbound.StatusMessage = backData.Message;
                }
                this.Finished(this, this._outbound);
            }
        }
        private void Client_GreetAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            PWSReturnValue backData = ReadReturnValue(e);
            // On success, Value carries the public key used to encrypt the account name and
            // password.
            if (backData.Code == 1)
            {
                this._publicKey = backData.Value;
                this._greetAsyncSuccess = true;
                this.ExchangeNameAsync(this.LoginID, this.UserName);
            }
            else
            {
                this._greetAsyncSuccess = false;

                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = false;
                this._outbound.Data = backData;
                if (backData.Code == -1)
                {
                    this._outbound.StatusMessage = "Connection Error (Diagnostic)";
                }
                else
                {
                    this._outbound.StatusMessage = backData.Message;
                }
                this.Finished(this, this._outbound);
            }
        }
        private void Client_ExchangeNameAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            PWSReturnValue backData = ReadReturnValue(e);
            // On success, moves on to sending the encrypted password under the same login id.
            if (backData.Code == 1)
            {
                this._exchangeNameAsyncSuccess = true;
                this.ExchangeCredentialsAsync(this.LoginID, this.Password);
            }
            else
            {
                this._exchangeNameAsyncSuccess = false;

                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = false;
                this._outbound.Data = backData;
                if (backData.Code == -1)
                {
                    // A -1 result, whether from the server or from a failed request, is shown as
                    // an invalid username or password.
                    this._outbound.StatusMessage = "Invalid username or password.";
                }
                else
                {
                    this._outbound.StatusMessage = backData.Message;
                }
                this.Finished(this, this._outbound);
            }
        }
        private void Client_ExchangeCredentialsAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            PWSReturnValue backData = ReadReturnValue(e);
            // On success the args are marked successful but Finished is not raised yet. It fires
            // once the server list completes, so the caller receives the credentials reply
            // together with the list.
            if (backData.Code == 1)
            {
                this.GameSessionGUID = backData.Value;
                this._exchangeCredentialsAsyncSuccess = true;
                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = true;
                this._outbound.StatusMessage = backData.Message;
                this._outbound.Data = backData;

                this.GetServerListAsync();
            }
            else
            {
                this._exchangeCredentialsAsyncSuccess = false;

                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = false;
                this._outbound.Data = backData;
                // Unlike the earlier steps, a -1 code keeps its message, which for a failed
                // request is the error's own text.
                this._outbound.StatusMessage = backData.Message;
                this.Finished(this, this._outbound);
            }
        }

        private void Client_MeetCuteAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // Same handling as the Meet reply: the flag, the login id and the next call to Greet
            // are identical.
            PWSReturnValue backData = ReadReturnValue(e);
            if (backData.Code == 1)
            {
                this._meetAsyncSuccess = true;
                this.LoginID = backData.Value;
                this.GreetAsync(this.LoginID);
            }
            else
            {
                this._meetAsyncSuccess = false;

                this._outbound.StatusCode = backData.Code;
                this._outbound.Success = false;
                this._outbound.Data = backData;
                if (backData.Code == -1)
                {
                    this._outbound.StatusMessage = "Connection Error (Network)";
                }
                else
                {
                    this._outbound.StatusMessage = backData.Message;
                }
                this.Finished(this, this._outbound);
            }
        }

        private void Client_GetServerListAsyncCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // A failed request counts as an empty body.
            string result = e.Error != null ? "" : e.Result;
            PWSServerList[] serverListData = JsonConvert.DeserializeObject<PWSServerList[]>(result);
            // A non-empty body counts as success. Success, StatusCode and Data keep the values set
            // by the credentials step, and only ServerList is added.
            if (result.Length > 0)
            {
                this.ServerList = serverListData;

                this._outbound.ServerList = this.ServerList;
                this.Finished(this, this._outbound);
            }
            else
            {
                // Overwrites the Success flag that the credentials step had set to true, so the
                // run ends as a failure with Code -1.
                this._outbound.StatusCode = -1;
                this._outbound.Success = false;
                this._loginState.Code = -1;
                this._loginState.Value = "Server";
                this._loginState.Message = "Invalid server list.";

                this._outbound.Data = this._loginState;
                this._outbound.StatusMessage = this._loginState.Message;
                this.Finished(this, this._outbound);
            }
        }
    }

    /// <summary>
    /// Data holds the reply or local failure of the step that ended the run. ServerList is filled
    /// only when the whole chain succeeds.
    /// </summary>
    public class LoginFinishedEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public PWSReturnValue Data { get; set; }
        public PWSServerList[] ServerList { get; set; }
    }

    public class RSAEncryptorKeys
    {
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
    }

    /// <summary>
    /// Common reply shape for every step. Code 1 means success and -1 marks a local or transport
    /// failure. Value carries the step's payload: the login id, the public key or the session id.
    /// </summary>
    public class PWSReturnValue
    {
        public int Code;
        public string Message;
        public string Value;
    }

    /// <summary>
    /// One entry of the JSON array returned by GetServerList; the public fields are filled by name
    /// during deserialization.
    /// </summary>
    public class PWSServerList
    {
        public string ServerName;
        public string ServerAddress;
        public string ServerLoad;
        public int ServerLoadValue;
        public string ServerVersion;
    }
}
