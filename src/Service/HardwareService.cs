/*
 * Builds a machine identifier from hardware serials read through WMI. GetMachineId reads the CPU
 * ProcessorId, baseboard SerialNumber and disk drive SerialNumber with GetWmiInfo, joins them with
 * hyphens, and returns their MD5 as an uppercase hex string from GetMd5Hash.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace OctoIsBusyApp.Service {
    /// <summary>
    /// 硬件信息服务
    /// 取CPU、主板、硬盘的序列号，组合后做MD5生成设备ID
    /// </summary>
    public class HardwareService {
        /// <summary>
        /// 生成唯一设备ID（CPU序列号 + 主板序列号 + 硬盘序列号 MD5）
        /// </summary>
        public static string GetMachineId() {
            string cpu   = GetWmiInfo("Win32_Processor",  "ProcessorId");
            string board = GetWmiInfo("Win32_BaseBoard",  "SerialNumber");
            string disk  = GetWmiInfo("Win32_DiskDrive",  "SerialNumber");
            // Each part can be "UNKNOWN" when its query fails, or empty when no instance has a
            // value, so the joined string might be "UNKNOWN--" and still hash to an id.
            string raw   = $"{cpu}-{board}-{disk}";
            return GetMd5Hash(raw);
        }

        /// <summary>
        /// 通过WMI读取硬件序列号
        /// </summary>
        private static string GetWmiInfo(string className, string propertyName) {
            string result = "";
            try {
                string query = $"SELECT {propertyName} FROM {className}";
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query)) {
                    
                    foreach (ManagementObject obj in searcher.Get()) {
                        // A per-object catch skips an instance whose property cannot be read and
                        // keeps scanning the rest.
                        try {
                            string? val = obj[propertyName]?.ToString();
                            if (!string.IsNullOrEmpty(val)) {
                                result = val;
                                // Only the first non-empty value is kept, so on a machine with
                                // several disks the first one enumerated wins.
                                break;
                            }
                        } catch {}
                    }
                }
            } catch (Exception) {
                return "UNKNOWN";
            }
            
            return result.Trim();
        }

        private static string GetMd5Hash(string input) {
            using (MD5 md5 = MD5.Create()) {
                byte[] dataBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(dataBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++) {
                    // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 becomes a
                    // 32-character id.
                    sb.Append(hash[i].ToString("X2")); // 转为十六进制字符串
                }
                return sb.ToString();
            }
        }
    }
}
