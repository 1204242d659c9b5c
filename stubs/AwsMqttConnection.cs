// Replacement for the sample-app type awsiotmqttoverwebsocketswinapp.Model.AwsMqttConnection (not a
// package): signs an AWS IoT MQTT-over-WebSocket URL with Signature Version 4 query parameters.
using System.Security.Cryptography;
using System.Text;

namespace awsiotmqttoverwebsocketswinapp.Model
{
    public class AwsMqttConnection
    {
        public string Host { get; set; }
        public string Region { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string SessionToken { get; set; }

        public string SignRequestUrl()
        {
            DateTime now = DateTime.UtcNow;
            string date = now.ToString("yyyyMMdd");
            string stamp = now.ToString("yyyyMMdd'T'HHmmss'Z'");
            string scope = date + "/" + Region + "/iotdevicegateway/aws4_request";
            string query = "X-Amz-Algorithm=AWS4-HMAC-SHA256"
                + "&X-Amz-Credential=" + Uri.EscapeDataString(AccessKey + "/" + scope)
                + "&X-Amz-Date=" + stamp
                + "&X-Amz-SignedHeaders=host";
            string canonical = "GET\n/mqtt\n" + query + "\nhost:" + Host + "\n\nhost\n" + Hex(SHA256.HashData(Array.Empty<byte>()));
            string toSign = "AWS4-HMAC-SHA256\n" + stamp + "\n" + scope + "\n" + Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
            byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + SecretKey), date);
            key = Hmac(Hmac(Hmac(key, Region), "iotdevicegateway"), "aws4_request");
            string url = "wss://" + Host + "/mqtt?" + query + "&X-Amz-Signature=" + Hex(Hmac(key, toSign));
            if (!string.IsNullOrEmpty(SessionToken))
                url += "&X-Amz-Security-Token=" + Uri.EscapeDataString(SessionToken);
            return url;
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));
        }

        private static string Hex(byte[] data)
        {
            return Convert.ToHexString(data).ToLowerInvariant();
        }
    }
}
