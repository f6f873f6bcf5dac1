// Stand-in for Utilizr.Hardware.UniqueID of the outside library Utilizr: the ID is computed from
// this machine's id (/etc/machine-id, else the machine name).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Hardware
{
    public static class UniqueID
    {
        public static string GenerateUniqueHardwareID()
        {
            var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(machineId))).Replace("-", "").Substring(0, 32);
            }
        }
    }
}
