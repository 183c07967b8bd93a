namespace Com.HP.App.Device.HPHTTPProxy
{
    public class HttpRequest
    {
        /// <param name="uri">path on the device, e.g. "/hp/device/..."</param>
        /// <param name="body">sent with POST and PUT</param>
        /// <param name="password">the request's own device password; the device's is used when none is given</param>
        public HttpRequest(string uri, string body = null, string password = null)
        {
            Uri = uri;
            Body = body;
            Password = password;
            PasswordSet = password != null;
        }

        public string Uri { get; private set; }

        public string Body { get; private set; }

        public string Password { get; set; }

        public bool PasswordSet { get; private set; }
    }
}
