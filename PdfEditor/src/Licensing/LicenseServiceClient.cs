using System;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace PdfEditor.Licensing
{
    /// <summary>
    /// Client for the license service.
    /// - Activate: sends activation code + fingerprint, receives JWT token
    /// - Validate: offline JWT validation using embedded public key
    /// - Deactivate: frees fingerprint slot on the server
    /// </summary>
    public class LicenseServiceClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly TokenValidationParameters _validationParams;
        private readonly RSA _rsa;
        private readonly RsaSecurityKey _rsaSecurityKey;
        private readonly string _apiKey;
        private bool _disposed;

        /// <summary>
        /// Creates a new license service client.
        /// </summary>
        /// <param name="baseUrl">License service base URL</param>
        /// <param name="publicKeyPem">RSA public key in PEM format (public half of signing pair)</param>
        /// <param name="apiKey">API key for authenticated endpoints</param>
        public LicenseServiceClient(string baseUrl, string publicKeyPem, string apiKey)
        {
            _apiKey = apiKey;
            _http = new HttpClient { BaseAddress = new Uri(baseUrl) };

            _rsa = RSA.Create();
            // ImportFromPem throws if the text holds no PEM block it can read, so a bad key fails
            // here rather than at first validation.
            _rsa.ImportFromPem(publicKeyPem.ToCharArray());
            // A token whose header kid matches this id resolves the key directly; with
            // TryAllIssuerSigningKeys below, a token with another kid or none is still checked
            // against it.
            _rsaSecurityKey = new RsaSecurityKey(_rsa) { KeyId = "license-signing-key" };

            // Issuer, audience, lifetime and signature must all pass, so a correctly signed token
            // with a different issuer or audience is rejected. Lifetime uses the library's default
            // clock skew.
            _validationParams = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = "https://lorrelialicense.azurewebsites.net",
                ValidateAudience = true,
                ValidAudience = "LorreLiaClient",
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = _rsaSecurityKey,
                TryAllIssuerSigningKeys = true
            };
        }

        /// <summary>
        /// Activate a license with the server. Returns a signed JWT token on success.
        /// Throws on failure (invalid code, fingerprint conflict, server error).
        /// </summary>
        public async Task<string> ActivateAsync(string licenseCode, string fingerprint, string product = "eaglepdf")
        {
            var body = JsonSerializer.Serialize(new
            {
                licenseCode,
                fingerprint,
                product,
                deviceName = Environment.MachineName
            });

            using var req = new HttpRequestMessage(HttpMethod.Post, "/api/activate");
            req.Headers.Add("x-functions-key", _apiKey);
            req.Content = new StringContent(body, Encoding.UTF8, "application/json");

            // SendAsync does not throw on an error status; only transport failures raise
            // HttpRequestException, and those reach the caller unchanged.
            using var resp = await _http.SendAsync(req);

            // Read before the status check so an error body can supply the message.
            string responseText = await resp.Content.ReadAsStringAsync();

            if (!resp.IsSuccessStatusCode)
            {
                string error;
                // Any parse failure, or an "error" value that is not a string, falls back to the
                // status code, e.g. a 409 with a plain-text body gives "Activation failed (HTTP
                // 409)".
                try
                {
                    var errJson = JsonNode.Parse(responseText);
                    error = errJson?["error"]?.GetValue<string>() ?? $"Activation failed (HTTP {(int)resp.StatusCode})";
                }
                catch
                {
                    error = $"Activation failed (HTTP {(int)resp.StatusCode})";
                }
                throw new Exception(error);
            }

            // Not guarded: a 2xx body that is not JSON throws JsonException. A 2xx body may still
            // carry an "error" field, which takes precedence over any token.
            var json = JsonNode.Parse(responseText);
            string? serverError = json?["error"]?.GetValue<string>();
            if (!string.IsNullOrEmpty(serverError))
                throw new Exception(serverError);

            string? token = json?["licenseToken"]?.GetValue<string>();
            if (string.IsNullOrEmpty(token))
                throw new Exception("Server returned unexpected response: " + responseText);

            return token;
        }

        /// <summary>
        /// Start (or resume) a free trial for this machine.
        /// Returns the JWT token, expiry (UTC), and whether this is new or resumed.
        /// Throws if the server rejects the request.
        /// </summary>
        public async Task<(string Token, DateTime ExpiresUtc, bool IsNewTrial)> StartTrialAsync(
            string fingerprint, string product = "eaglepdf")
        {
            var body = JsonSerializer.Serialize(new { fingerprint, product });

            using var req = new HttpRequestMessage(HttpMethod.Post, "/api/trial");

            req.Content = new StringContent(body, Encoding.UTF8, "application/json");
            using var resp = await _http.SendAsync(req);

            string responseText = await resp.Content.ReadAsStringAsync();
            // Parsed before the status check and not guarded, so a non-JSON body throws
            // JsonException whether or not the request succeeded.
            var json = JsonNode.Parse(responseText);

            if (!resp.IsSuccessStatusCode)
            {
                string error = json?["error"]?.GetValue<string>() ?? "Trial request failed.";
                throw new Exception(error);
            }

            string? token = json?["licenseToken"]?.GetValue<string>();
            if (string.IsNullOrEmpty(token))
                throw new Exception("Server returned unexpected trial response: " + responseText);

            string? expiresStr = json?["expiresUtc"]?.GetValue<string>();
            if (string.IsNullOrEmpty(expiresStr))
                throw new Exception("Server response missing expiresUtc: " + responseText);

            // DateTime.Parse uses the current culture. A value with "Z" or an offset comes back as
            // local time and is converted to UTC; one with neither is taken as local time.
            DateTime expiresUtc = DateTime.Parse(expiresStr).ToUniversalTime();
            // A missing flag counts as a new trial.
            bool isNewTrial = json?["isNewTrial"]?.GetValue<bool>() ?? true;

            return (token, expiresUtc, isNewTrial);
        }

        /// <summary>
        /// Quick server check: does this activation code + fingerprint have a valid slot?
        /// Returns (Valid, Status) where Status is: active, not_found, revoked, fingerprint_mismatch.
        /// Network failures return (true, "offline"); an unreadable response returns (false, "server_error").
        /// </summary>
        public async Task<(bool Valid, string Status)> ValidateAsync(string licenseCode, string fingerprint)
        {
            // Only transport errors and cancellation are absorbed below; other exceptions, such as
            // a wrongly typed JSON field, propagate.
            try
            {
                var body = JsonSerializer.Serialize(new { licenseCode, fingerprint });

                using var req = new HttpRequestMessage(HttpMethod.Post, "/api/validate");
                req.Headers.Add("x-functions-key", _apiKey);
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");

                // The 5-second limit covers both sending and reading the body. When it expires,
                // the cancellation exception is caught below and reported as offline.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var resp = await _http.SendAsync(req, cts.Token);
                var respBody = await resp.Content.ReadAsStringAsync(cts.Token);

                JsonNode? json = null;
                try
                {
                    json = JsonNode.Parse(respBody);
                }
                catch
                {
                    // JSON parse failed — fall through to return server_error
                }

                // A body of the JSON literal null parses to null and is reported as server_error.
                if (json != null)
                {
                    // Missing fields read as not valid with status "unknown".
                    bool valid = json["valid"]?.GetValue<bool>() ?? false;
                    string status = json["status"]?.GetValue<string>() ?? "unknown";
                    return (valid, status);
                }

                return (false, "server_error");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or OperationCanceledException)
            {
                // Network failure — reported as offline so caller can distinguish it from a server error
                return (true, "offline");
            }
        }

        /// <summary>
        /// Deactivate a license slot, freeing it for activation on another machine.
        /// Throws on failure (invalid code, server error, etc.).
        /// </summary>
        public async Task DeactivateAsync(string licenseCode, string fingerprint)
        {
            var body = JsonSerializer.Serialize(new { licenseCode, fingerprint });

            using var req = new HttpRequestMessage(HttpMethod.Post, "/api/deactivate");
            req.Headers.Add("x-functions-key", _apiKey);
            req.Content = new StringContent(body, Encoding.UTF8, "application/json");

            using var resp = await _http.SendAsync(req);

            if (!resp.IsSuccessStatusCode)
            {
                // The body is read only on failure; a success body is ignored.
                string responseText = await resp.Content.ReadAsStringAsync();
                string error;
                try
                {
                    var errJson = JsonNode.Parse(responseText);
                    error = errJson?["error"]?.GetValue<string>() ?? $"Deactivation failed (HTTP {(int)resp.StatusCode})";
                }
                catch
                {
                    error = $"Deactivation failed (HTTP {(int)resp.StatusCode})";
                }
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Validate a JWT token offline using the embedded RSA public key.
        /// Returns the ClaimsPrincipal if valid, throws on invalid/expired.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string jwt)
        {
            var handler = new JsonWebTokenHandler();
            // Blocks on the async call. Failures come back in the result rather than being thrown.
            TokenValidationResult result = handler.ValidateTokenAsync(jwt, _validationParams).GetAwaiter().GetResult();

            if (!result.IsValid)
                throw result.Exception;

            return new ClaimsPrincipal(result.ClaimsIdentity);
        }

        public void Dispose()
        {
            // Repeat calls do nothing. The security key wraps _rsa, so no token can be verified
            // after disposal.
            if (_disposed) return;
            _disposed = true;
            _http.Dispose();
            _rsa.Dispose();
        }
    }
}
