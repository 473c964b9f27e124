using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using HyperVRemoteTools.Diagnostics;
using IXREVAN.VM.HyperV;

namespace HyperVRemoteTools
{
    public class HyperVRemoteToolsService : IHyperVRemoteTools
    {
        private const int ChunkSize = 64 * 1024;

        private readonly Dictionary<string, FileStream> files = new Dictionary<string, FileStream>();
        private readonly Dictionary<long, UserProcess> processes = new Dictionary<long, UserProcess>();
        private long lastProcessID;

        private static T Run<T>(Func<T> job)
        {
            try
            {
                return job();
            }
            catch (Exception e)
            {
                throw new FaultException<HyperVFault>(new HyperVFault { Message = e.Message }, e.Message);
            }
        }

        private static void Run(Action job)
        {
            Run<object>(() => { job(); return null; });
        }

        private string Open(FileStream file)
        {
            string fileID = Guid.NewGuid().ToString();
            files.Add(fileID, file);
            return fileID;
        }

        public long GetVersion()
        {
            return HyperVRemoteToolsConstants.Version;
        }

        public string CreateTempDirectory()
        {
            return Run(() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
        }

        public void CreateDirectory(string path)
        {
            Run(() => { Directory.CreateDirectory(path); });
        }

        public void DeleteDirectory(string path)
        {
            Run(() => Directory.Delete(path, true));
        }

        public bool IsFileExist(string path)
        {
            return Run(() => File.Exists(path));
        }

        public void DeleteFile(string path)
        {
            Run(() => File.Delete(path));
        }

        public string OpenFileForDownload(string path)
        {
            return Run(() => Open(File.OpenRead(path)));
        }

        public FileTransferInfo DownloadFile(string fileID)
        {
            return Run(() =>
            {
                byte[] data = new byte[ChunkSize];
                Array.Resize(ref data, files[fileID].Read(data, 0, ChunkSize));
                return new FileTransferInfo { Data = data };
            });
        }

        public string OpenFileForUpload(string path)
        {
            return Run(() => Open(File.Create(path)));
        }

        public void UploadFile(string fileID, FileTransferInfo transferInfo)
        {
            Run(() => files[fileID].Write(transferInfo.Data, 0, transferInfo.Data.Length));
        }

        public void CloseFile(string fileID)
        {
            Run(() =>
            {
                files[fileID].Dispose();
                files.Remove(fileID);
            });
        }

        public long CreateProcess(string appName, string param, string username, string password, bool interactive)
        {
            return Run(() =>
            {
                processes.Add(++lastProcessID, UserProcess.Start(appName, param, username, password, interactive));
                return lastProcessID;
            });
        }

        public bool WaitProcess(long processID, int timeout)
        {
            return Run(() => processes[processID].WaitForExit(timeout));
        }

        public int GetExitCodeProcess(long processID)
        {
            return Run(() => processes[processID].ExitCode);
        }

        public void TerminateProcess(long processID)
        {
            Run(() => processes[processID].Terminate());
        }

        public void CloseProcess(long processID)
        {
            Run(() =>
            {
                processes[processID].Dispose();
                processes.Remove(processID);
            });
        }
    }
}
