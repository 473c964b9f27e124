using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IXREVAN.VM.HyperV
{
    public static class HyperVRemoteToolsConstants
    {
        public const int Version = 1;

        public const int Port = 48011;
        public const string ExecutableName = "HyperVRemoteTools.exe";
        public const string EndpointName = "IXREVANHyperVRemoteTools";
        public const string DisplayName = "Hyper-V Remote Tools";
    }

    [DataContract]
    public class HyperVFault
    {
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public class FileTransferInfo
    {
        [DataMember]
        public byte[] Data { get; set; }
    }

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IHyperVRemoteTools
    {
        [OperationContract]                                                             //Returns Version
        long GetVersion();

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        string CreateTempDirectory();

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void CreateDirectory(string path);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void DeleteDirectory(string path);

        [OperationContract]                                                             //Returns File Existance
        [FaultContract(typeof(HyperVFault))]
        bool IsFileExist(string path);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void DeleteFile(string path);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        string OpenFileForDownload(string path);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        FileTransferInfo DownloadFile(string fileID);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        string OpenFileForUpload(string path);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void UploadFile(string fileID, FileTransferInfo transferInfo);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void CloseFile(string fileID);
        
        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        long CreateProcess(string appName, string param, string username, string password, bool interactive);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        bool WaitProcess(long processID, int timeout);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        int GetExitCodeProcess(long processID);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void TerminateProcess(long processID);

        [OperationContract]
        [FaultContract(typeof(HyperVFault))]
        void CloseProcess(long processID);
    }
}
