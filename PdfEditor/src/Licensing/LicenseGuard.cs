using System;
using System.Threading.Tasks;

namespace PdfEditor.Licensing
{
    /// <summary>
    /// Checks the licence stored in the settings: its token must verify against the licence
    /// service's public key (compiled in) and the service must confirm the activation for this
    /// machine. The service address and API key are settings (AppConfig); none is built in, and
    /// without them and the key no licence is valid.
    /// </summary>
    public static class LicenseGuard
    {
        /// <summary>
        /// The public half of the licence service's signing key, compiled into the program so that
        /// no setting can replace it. None ships with this source, so no licence validates.
        /// </summary>
        private const string EmbeddedPublicKeyPem = "";

        public static async Task<LicenseStatus> CheckAsync()
        {
            string? token = AppConfig.LicenseToken;
            if (string.IsNullOrWhiteSpace(token))
                return new LicenseStatus { IsValid = false, Error = "No licence is activated on this computer. Please enter your activation code." };
            if (!IsServiceConfigured(out var notConfigured))
                return notConfigured;

            try
            {
                using var client = CreateClient();
                // Throws when the signature, issuer, audience or lifetime is wrong.
                client.ValidateToken(token);
                var (valid, status) = await client.ValidateAsync(AppConfig.LicenseCode ?? "", MachineFingerprint.GetFingerprint());
                if (!valid)
                    return new LicenseStatus { IsValid = false, Error = $"The licence is not valid on this computer ({status})." };
                return new LicenseStatus { IsValid = true };
            }
            catch (Exception ex)
            {
                return new LicenseStatus { IsValid = false, Error = "The stored licence could not be verified: " + ex.Message };
            }
        }

        /// <summary>Activates this machine with the code, stores the token the service returns
        /// and checks it.</summary>
        public static async Task<LicenseStatus> ActivateAsync(string licenseCode)
        {
            if (string.IsNullOrWhiteSpace(licenseCode))
                return new LicenseStatus { IsValid = false, Error = "Please enter your activation code." };
            if (!IsServiceConfigured(out var notConfigured))
                return notConfigured;

            try
            {
                string token;
                using (var client = CreateClient())
                    token = await client.ActivateAsync(licenseCode.Trim(), MachineFingerprint.GetFingerprint());
                AppConfig.SetLicense(licenseCode.Trim(), token);
            }
            catch (Exception ex)
            {
                return new LicenseStatus { IsValid = false, Error = ex.Message };
            }
            return await CheckAsync();
        }

        private static bool IsServiceConfigured(out LicenseStatus status)
        {
            status = new LicenseStatus
            {
                IsValid = false,
                Error = "The licence service is not configured (LicenseServiceUrl in " + AppConfig.SettingsPath + ", and the service's public key in the program).",
            };
            return !string.IsNullOrWhiteSpace(AppConfig.LicenseServiceUrl) && !string.IsNullOrWhiteSpace(EmbeddedPublicKeyPem);
        }

        private static LicenseServiceClient CreateClient() =>
            new LicenseServiceClient(AppConfig.LicenseServiceUrl, EmbeddedPublicKeyPem, AppConfig.LicenseApiKey);
    }
}
