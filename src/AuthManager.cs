/*
 * Keeps one login session in memory. Login rejects an empty username or password, then posts both
 * as JSON, with an API key header, to the auth endpoint. On a success status it signs a JWT for
 * the username locally and sets a one-day expiry. IsAuthenticated checks the token and expiry, and
 * Logout clears both. Init must run before Login, because it sets the key, issuer and audience
 * used for signing.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Authenticator
{
    public class AuthManager
    {
        private string _token;
        private string secretKey;
        private string issuer;
        private string audience;
        /// <summary>
        /// Its default, DateTime.MinValue, always counts as expired in IsAuthenticated.
        /// </summary>
        private DateTime _tokenExpiry;


        public void Init() { 
            secretKey = "PLACEHOLDERSECRETKEYBASE64VALUE0";
            issuer = "https://service.example";
            audience = "https://service.example/api";
        }


        public async Task<bool> Login(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                Console.WriteLine("Username and password cannot be empty.");
                return false;
            }

            // Serializes to an object with Username and Password fields, sent as UTF-8 JSON.
            var requestBody = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Username = username, Password = password }), Encoding.UTF8, "application/json");
            requestBody.Headers.Add("x-api-key", Constants.API_KEY);


            try
            {
                using (var httpClient = new HttpClient()) 
                {
                    HttpResponseMessage response = await httpClient.PostAsync(Constants.DOMAIN, requestBody);

                    // A non-success status throws HttpRequestException, which the catch below
                    // turns into false.
                    response.EnsureSuccessStatusCode();

                    var responseData = await response.Content.ReadAsStringAsync();
                    ProcessResponse(responseData, username);
                    return true;
                    
                }
            }
            catch (HttpRequestException)
            {
                // Only HTTP failures end here; errors from token generation still propagate to the
                // caller.
                return false;
            }
        }

        public void Logout()
        {
            _token = null;
            _tokenExpiry = DateTime.MinValue;
        }

        public bool IsAuthenticated()
        {
            // Both checks must hold: the token is non-empty and the local-time expiry is still
            // ahead.
            if (!string.IsNullOrEmpty(_token) && DateTime.Now < _tokenExpiry)
            {
                return true;
            }

            return false;
        }

        private void ProcessResponse(string responseData, string username)
        {
            JwtTokenGenerator jwtTokenGenerator = new JwtTokenGenerator(this.secretKey, this.issuer, this.audience);
            _token = jwtTokenGenerator.GenerateToken(username);
            // Set separately from the token's own one-day expiry, both from local time.
            _tokenExpiry = DateTime.Now.AddDays(1);
        }
    }
}
