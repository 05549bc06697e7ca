using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace PdfEditor.Licensing
{
    /// <summary>
    /// Generates a stable machine fingerprint from hardware identifiers.
    /// Combines CPU ID + motherboard serial + MAC address + disk serial,
    /// then SHA-256 hashes the concatenation.
    ///
    /// Used by LicenseServiceClient to bind a license to a specific machine.
    /// </summary>
    public static class MachineFingerprint
    {
        /// <summary>
        /// Not synchronized: threads racing on the first call may each compute the value, and the
        /// last write wins.
        /// </summary>
        private static string? _cached;

        /// <summary>
        /// Returns a stable hex fingerprint string for this machine.
        /// Cached after first call since hardware doesn't change at runtime.
        /// </summary>
        public static string GetFingerprint()
        {
            if (_cached != null)
                return _cached;

            // Component order is part of the hash input; reordering or adding a part changes every
            // fingerprint and no longer matches existing server activations. A missing part still
            // contributes "UNKNOWN", so the fingerprint changes when a part becomes readable.
            string cpu = GetWmiValue("Win32_Processor", "ProcessorId");
            string moboSerial = GetWmiValue("Win32_BaseBoard", "SerialNumber");
            string mac = GetFirstPhysicalMac();
            string diskSerial = GetWmiValue("Win32_DiskDrive", "SerialNumber");

            // Concatenate all available identifiers
            string combined = string.Join("|", new[] { cpu, moboSerial, mac, diskSerial });

            // SHA-256 hash → hex string
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
            // Upper-case hex of 32 bytes, always 64 characters.
            _cached = Convert.ToHexString(hash);

            return _cached;
        }

        /// <summary>
        /// Returns a shorter 16-char prefix of the fingerprint for display purposes.
        /// The full fingerprint is what we send to the server.
        /// </summary>
        public static string GetShortFingerprint()
        {
            // Safe to slice because the fingerprint is always 64 characters.
            return GetFingerprint()[..16];
        }

        /// <summary>
        /// Query WMI for a single property value from a given WMI class.
        /// Returns "UNKNOWN" if the query fails (e.g., VM without WMI passthrough).
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
                // The first instance with a usable value wins, so with several drives or boards
                // the WMI enumeration order decides which one is used.
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    string? val = obj[property]?.ToString()?.Trim();
                    // Skip empty values and the common OEM placeholder
                    if (!string.IsNullOrWhiteSpace(val) &&
                        val != "To Be Filled By O.E.M.")
                    {
                        return val;
                    }
                }
            }
            catch
            {
                // WMI can fail in containers/VMs — return placeholder
            }
            return "UNKNOWN";
        }

        /// <summary>
        /// Returns the first usable MAC address among interfaces that are up and are
        /// neither loopback nor tunnel, ordered by interface name.
        /// </summary>
        private static string GetFirstPhysicalMac()
        {
            try
            {
                // PhysicalAddress.ToString gives 12 hex digits with no separators. Because only
                // interfaces that are up qualify, switching an adapter on or off can change the
                // chosen MAC and with it the fingerprint.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up
                              && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                              && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .OrderBy(ni => ni.Name) // deterministic order
                    .Select(ni => ni.GetPhysicalAddress()?.ToString())
                    .FirstOrDefault(mac => !string.IsNullOrWhiteSpace(mac) && mac != "000000000000")
                    ?? "UNKNOWN";
            }
            catch
            {
                // NetworkInterface can fail in some environments
                return "UNKNOWN";
            }
        }
    }
}
