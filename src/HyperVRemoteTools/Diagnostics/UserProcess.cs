using System;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using Microsoft.Win32;

namespace HyperVRemoteTools.Diagnostics
{
    public class UserProcess : IDisposable
    {
        private PROCESS_INFORMATION processInfo;
        private readonly ProcessWaitHandle waitHandle;
        private readonly ImpersonatedUserProcessEnvironment environment;

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public uint cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public ushort wShowWindow;
            public ushort cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        };

        private class ProcessWaitHandle : WaitHandle
        {
            public ProcessWaitHandle(IntPtr hProcess)
            {
                this.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(hProcess, false);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            StringBuilder lpCommandLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetExitCodeProcess(
            IntPtr hProcess,
            out uint lpExitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool TerminateProcess
        (
            IntPtr hProcess,
            uint uExitCode
        );

        private UserProcess(PROCESS_INFORMATION processInfo, ImpersonatedUserProcessEnvironment environment)
        {
            this.processInfo = processInfo;
            this.environment = environment;
            this.waitHandle = new ProcessWaitHandle(processInfo.hProcess);
        }

        ~UserProcess()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                environment.Dispose();
            }

            if (processInfo.hProcess != IntPtr.Zero)
            {
                ImpersonatedUserProcessEnvironment.CloseHandle(processInfo.hProcess);
                processInfo.hProcess = IntPtr.Zero;
            }

            if (processInfo.hThread != IntPtr.Zero)
            {
                ImpersonatedUserProcessEnvironment.CloseHandle(processInfo.hThread);
                processInfo.hThread = IntPtr.Zero;
            }
        }

        public static UserProcess Start(string appName, string param, string username, string password, bool interactive)
        {
            var env = new ImpersonatedUserProcessEnvironment(username, password, interactive, IntegrityLevel.High);

            STARTUPINFO si = new STARTUPINFO();
            si.cb = (uint)Marshal.SizeOf(si.GetType());

            StringBuilder commandLine = new StringBuilder(appName.Length + param.Length + 4);
            commandLine.Append("\"");
            commandLine.Append(appName);
            commandLine.Append("\" ");
            commandLine.Append(param);
            PROCESS_INFORMATION pi;
            bool result = CreateProcessAsUser(env.UserToken,
                                              null,
                                              commandLine,
                                              IntPtr.Zero,
                                              IntPtr.Zero,
                                              true,
                                              env.CreationFlags,
                                              env.EnvironmentBlock,
                                              null,
                                              ref si,
                                              out pi);
            if (!result)
            {
                env.Dispose();
                throw new Win32Exception();
            }
            return new UserProcess(pi, env);
        }

        public int ExitCode
        {
            get
            {
                if (processInfo.hProcess == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(GetType().ToString());
                }

                uint exitCode;
                bool result = GetExitCodeProcess(processInfo.hProcess, out exitCode);
                if (!result)
                {
                    throw new Win32Exception();
                }

                return ((int)exitCode);
            }
        }

        public bool WaitForExit(int timeout)
        {
            if (processInfo.hProcess == IntPtr.Zero)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            return waitHandle.WaitOne(timeout);
        }

        public void Terminate()
        {
            if (processInfo.hProcess == IntPtr.Zero)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }

            bool result = TerminateProcess(processInfo.hProcess, 995);
            if (!result)
            {
                throw new Win32Exception();
            }
        }
    }
}
