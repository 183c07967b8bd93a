namespace Com.HP.App.Device.HPHTTPProxy
{
    public class HttpResponse
    {
        /// <param name="responseCode">HTTP status in digits; "904" when the device could not be reached</param>
        public HttpResponse(string responseCode, string body = null)
        {
            ResponseCode = responseCode;
            Body = body;
        }

        public string ResponseCode { get; private set; }

        public string Body { get; private set; }
    }
}
