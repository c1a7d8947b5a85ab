/*
 * Tests the JWT generator on its own, then drives AuthManager against the stub sign-in service.
 * xUnit makes a new AuthManagerTests instance for each test, so each test gets its own stub
 * listener, on its own free loopback port, with one account alice:secret. The listener is closed
 * in Dispose. Constants.DOMAIN is static and shared, so the constructor must set it before the
 * stub starts and before Init.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Authenticator.Tests
{
    public class JwtTokenGeneratorTests
    {
        [Fact]
        public void TokenValidatesWithItsKeyIssuerAndAudienceAndNamesItsSubject()
        {
            string key = "PLACEHOLDERSECRETKEYBASE64VALUE0";
            string token = new JwtTokenGenerator(key, "issuer", "audience").GenerateToken("alice");

            // Validation uses the same key string, Base64-decoded, so the generator must read its
            // key the same way.
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = "issuer",
                ValidAudience = "audience",
                IssuerSigningKey = new SymmetricSecurityKey(Convert.FromBase64String(key))
            };
            // ValidateToken throws on a bad signature, issuer, audience or expiry, and that fails
            // the test.
            new JwtSecurityTokenHandler().ValidateToken(token, parameters, out SecurityToken validated);

            Assert.Equal("alice", ((JwtSecurityToken)validated).Subject);
        }
    }

    public class AuthManagerTests : IDisposable
    {
        private readonly HttpListener _service;
        private readonly AuthManager _authManager = new AuthManager();

        public AuthManagerTests()
        {
            Constants.DOMAIN = "http://127.0.0.1:" + FreePort() + "/";
            _service = Stubs.AuthService.Start(Constants.DOMAIN, Constants.API_KEY, new[] { "alice:secret" });
            _authManager.Init();
        }

        public void Dispose()
        {
            _service.Close();
        }

        [Fact]
        public async Task LoginWithAcceptedAccountSignsIn()
        {
            Assert.True(await _authManager.Login("alice", "secret"));
            Assert.True(_authManager.IsAuthenticated());
            // Reads the private _token field by reflection. If the field is renamed, GetField
            // gives null and the test throws.
            var token = new JwtSecurityToken((string)typeof(AuthManager).GetField("_token", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_authManager));
            Assert.Equal("alice", token.Subject);
            // The issued token must stay valid for more than 23 hours from now.
            Assert.True(token.ValidTo > DateTime.UtcNow.AddHours(23));
        }

        [Fact]
        public async Task LogoutSignsOut()
        {
            await _authManager.Login("alice", "secret");
            _authManager.Logout();
            Assert.False(_authManager.IsAuthenticated());
        }

        [Fact]
        public async Task RefusedOrFailedLoginLeavesSignedOut()
        {
            // An empty name, an empty password and a wrong password each get 401 from the stub and
            // must give false.
            Assert.False(await _authManager.Login("", "secret"));
            Assert.False(await _authManager.Login("alice", ""));
            Assert.False(await _authManager.Login("alice", "wrong"));
            // Points at a newly freed port where nothing listens, so Login can't reach the stub
            // and must return false rather than throw.
            Constants.DOMAIN = "http://127.0.0.1:" + FreePort() + "/";
            Assert.False(await _authManager.Login("alice", "secret"));
            Assert.False(_authManager.IsAuthenticated());
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port. The listener is stopped at once so the stub can
        /// bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
