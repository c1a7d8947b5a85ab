using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Authenticator
{
    /// <summary>
    /// Builds signed JWTs for one key, issuer and audience.
    /// </summary>
    internal class JwtTokenGenerator
    {
        private readonly string _secretKey;
        private readonly string _issuer;
        private readonly string _audience;

        public JwtTokenGenerator(string secretKey, string issuer, string audience)
        {
            _secretKey = secretKey;
            _issuer = issuer;
            _audience = audience;
        }

        /// <summary>
        /// Each call returns a different token, since the jti claim is a new GUID. A key that is
        /// not valid Base64 makes Convert.FromBase64String throw.
        /// </summary>
        public string GenerateToken(string username)
        {
            // Set the expiration time of the token
            var tokenExpiration = DateTime.Now.AddDays(1);

            // Define the signing credentials using a symmetric key and the specified algorithm
            var signingCredentials = new SigningCredentials(new SymmetricSecurityKey(Convert.FromBase64String(_secretKey)), SecurityAlgorithms.HmacSha256);

            // Define the claims for the token
            var claims = new[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, username),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
            };

            // Create the JWT token
            var token = new JwtSecurityToken(
                issuer: _issuer,
                audience: _audience,
                claims: claims,
                expires: tokenExpiration,
                signingCredentials: signingCredentials
            );

            // Serialize the token to a string
            var tokenHandler = new JwtSecurityTokenHandler();
            // WriteToken produces the compact header.payload.signature string.
            var encodedToken = tokenHandler.WriteToken(token);

            return encodedToken;
        }
    }
}
