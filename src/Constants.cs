/*
 * Holds the API key header value and endpoint URL that Login posts to.
 */
namespace Authenticator
{
    public class Constants
    {
        public static string API_KEY = "YOUR_API_KEY";

        public static string DOMAIN = "https://service.example/auth";

        public Constants()
        {
        }
    }
}
