/*
 * Streams a file through MD5 and returns the 16-byte digest as 32 lowercase hex characters with
 * BitConverter's dashes removed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Core.Executable.Helpers
{
    public static class HardwareInfoHelper
    {
        public static string CalculateMD5(string filePath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
