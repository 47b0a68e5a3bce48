/*
 * Reads machine and process facts: a network adapter's MAC, the computer name, the CPU id from
 * WMI, the current thread id, the call stack as text, and the program folder. Each hardware value
 * is looked up once and kept in a static field. MacAddr and CpuId count as cached only when
 * non-empty, so a failed lookup runs again on the next access. Every lookup catches its own
 * exceptions and falls back to empty text or a fixed name.
 */
namespace AppBase.Common
{
    using System;
    using Base;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Text;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class ProcTool
    {
        #region 硬件环境
        private static string _macAddr;
        public static string MacAddr
        {
            get
            {
                if (string.IsNullOrEmpty(_macAddr))
                {
                    try
                    {
                        var allNetConfig = NetworkInterface.GetAllNetworkInterfaces();
                        foreach (var netInterface in allNetConfig)
                        {
                            // BitConverter.ToString gives hyphen-separated hex bytes; an adapter
                            // with no physical address gives the empty string, which the check
                            // below skips.
                            string strMac = BitConverter.ToString(netInterface.GetPhysicalAddress().GetAddressBytes());
                            // Any address that contains four zero bytes in a row is passed over.
                            if (strMac.Contains("00-00-00-00"))
                            {
                                continue;
                            }
                            if (!string.IsNullOrEmpty(strMac))
                            {
                                _macAddr = strMac;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Storing empty text leaves the getter to retry on a later call; if no
                        // adapter qualifies, the field stays null and is retried the same way.
                        _macAddr = string.Empty;
                    }
                }
                return _macAddr;
            }
        }

        private static string _computerName;
        public static string ComputerName
        {
            get
            {
                if (string.IsNullOrEmpty(_computerName))
                {
                    try
                    {
                        _computerName = SystemInformation.ComputerName;
                    }
                    catch (Exception)
                    {
                        // Unlike the other getters, a failure here stores a fixed non-empty name,
                        // so the fallback is cached and never retried.
                        _computerName = "unknown_computer_name";
                    }
                }
                return _computerName;
            }
        }

        private static string _cpuId;
        public static string CpuId
        {
            get
            {
                if (string.IsNullOrEmpty(_cpuId))
                {
                    try
                    {
                        ManagementClass processorClass = new ManagementClass("Win32_Processor");
                        // Takes the first processor with a non-empty ProcessorId; a missing
                        // property or null value throws and ends up in the catch.
                        foreach (var manageBaseObj in processorClass.GetInstances())
                        {
                            var mo = (ManagementObject)manageBaseObj;
                            _cpuId = mo.Properties["ProcessorId"].Value.ToString();
                            if (!string.IsNullOrEmpty(_cpuId))
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        _cpuId = string.Empty;
                    }
                }
                return _cpuId;
            }
        }
        #endregion
        #region 进程信息
        public static int GetThreadID()
        {
            // Each call also writes an Info log line with the id.
            var tid = Thread.CurrentThread.ManagedThreadId;

            GLogger.Info($"ThreadId: {tid}");

            return tid;
        }

        public static string GetStackTrace()
        {
            var st = new StackTrace();
            StackFrame[] sfs = st.GetFrames();
            StringBuilder sb = new StringBuilder();
            // Frames run from this method out to the outermost caller, one "Type: Method" line
            // each, and frame 0 is GetStackTrace itself.
            for (int i = 0; i < sfs.Length; i++)
            {
                var method = sfs[i].GetMethod();
                sb.AppendFormat("{0}: {1}\n", method.DeclaringType.FullName, method.Name);
            }
            return sb.ToString();
        }
        #endregion




        #region 进程环境
        private static string _programFolder;
        public static string ProgramFolder
        {
            get
            {
                if (_programFolder == null)
                {
                    // Trailing slashes are trimmed so callers can append "/" plus a name without a
                    // doubled separator; the result is cached on first read.
                    _programFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
                }
                return _programFolder;
            }
        }
        #endregion
    }

}
