using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace HyperVRemoteTools.Diagnostics
{
    public enum IntegrityLevel
    {
        High = 0x3000,
    }

    public class ImpersonatedUserProcessEnvironment : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int TokenSessionId = 12;
        private const int TokenIntegrityLevel = 25;
        private const int SE_GROUP_INTEGRITY = 0x20;
        private const uint CREATE_NEW_CONSOLE = 0x10;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x400;
        private const uint CREATE_NO_WINDOW = 0x08000000;

        private IntPtr userToken;
        private IntPtr environmentBlock;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool SetTokenInformation(
            IntPtr TokenHandle,
            int TokenInformationClass,
            IntPtr TokenInformation,
            int TokenInformationLength);

        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(
            out IntPtr lpEnvironment,
            IntPtr hToken,
            bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        public ImpersonatedUserProcessEnvironment(string username, string password, bool interactive, IntegrityLevel integrityLevel)
        {
            try
            {
                if (!LogonUser(username, null, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out this.userToken))
                {
                    throw new Win32Exception();
                }

                SecurityIdentifier label = new SecurityIdentifier("S-1-16-" + (int)integrityLevel);
                byte[] sid = new byte[label.BinaryLength];
                label.GetBinaryForm(sid, 0);
                SetTokenInformation(TokenIntegrityLevel, 2 * IntPtr.Size + sid.Length, info =>
                {
                    Marshal.WriteIntPtr(info, info + 2 * IntPtr.Size);
                    Marshal.WriteInt32(info, IntPtr.Size, SE_GROUP_INTEGRITY);
                    Marshal.Copy(sid, 0, info + 2 * IntPtr.Size, sid.Length);
                });

                if (interactive)
                {
                    SetTokenInformation(TokenSessionId, 4, info => Marshal.WriteInt32(info, (int)WTSGetActiveConsoleSessionId()));
                }

                if (!CreateEnvironmentBlock(out this.environmentBlock, this.userToken, false))
                {
                    throw new Win32Exception();
                }

                this.CreationFlags = CREATE_UNICODE_ENVIRONMENT | (interactive ? CREATE_NEW_CONSOLE : CREATE_NO_WINDOW);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public IntPtr UserToken
        {
            get { return userToken; }
        }

        public IntPtr EnvironmentBlock
        {
            get { return environmentBlock; }
        }

        public uint CreationFlags { get; private set; }

        private void SetTokenInformation(int informationClass, int length, Action<IntPtr> fill)
        {
            IntPtr info = Marshal.AllocHGlobal(length);
            try
            {
                fill(info);
                if (!SetTokenInformation(userToken, informationClass, info, length))
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        public void Dispose()
        {
            if (environmentBlock != IntPtr.Zero)
            {
                DestroyEnvironmentBlock(environmentBlock);
                environmentBlock = IntPtr.Zero;
            }

            if (userToken != IntPtr.Zero)
            {
                CloseHandle(userToken);
                userToken = IntPtr.Zero;
            }
        }
    }
}
