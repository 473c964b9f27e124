using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using HyperVRemoteTools;
using IXREVAN.VM.HyperV;
using Xunit;

namespace HyperVRemoteTools.Tests
{
    public class ToolFixture : IDisposable
    {
        public readonly List<string> Output = new List<string>();
        private readonly Process tool;

        public ToolFixture()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            tool = Process.Start(start);
            do
            {
                Output.Add(tool.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The tool stopped: " + string.Join("\n", Output)));
            }
            while (!Output.Last().Contains(" listening on "));
        }

        public IHyperVRemoteTools Connect()
        {
            return new ChannelFactory<IHyperVRemoteTools>(Program.CreateBinding(), Program.Address).CreateChannel();
        }

        public void Dispose()
        {
            tool.Kill();
        }
    }

    public class HyperVRemoteToolsTests : IClassFixture<ToolFixture>
    {
        private readonly ToolFixture tool;
        private readonly IHyperVRemoteTools client;

        public HyperVRemoteToolsTests(ToolFixture tool)
        {
            this.tool = tool;
            this.client = tool.Connect();
        }

        [Fact]
        public void StartOpensTheFirewallThenServesTheVersion()
        {
            Assert.Equal(2, tool.Output.Count);
            Assert.Equal("firewall: rule \"" + HyperVRemoteToolsConstants.DisplayName + "\" allows tcp " + HyperVRemoteToolsConstants.Port + " in", tool.Output[0]);
            Assert.Equal(HyperVRemoteToolsConstants.Version, client.GetVersion());
        }

        [Fact]
        public void CreatesAndDeletesDirectories()
        {
            string temp = client.CreateTempDirectory();
            Assert.StartsWith(Path.GetTempPath(), temp);
            string path = Path.Combine(temp, "a", "b");
            client.CreateDirectory(path);
            Assert.True(Directory.Exists(path));
            client.DeleteDirectory(temp);
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void TellsAndDeletesFiles()
        {
            string path = Path.GetTempFileName();
            Assert.True(client.IsFileExist(path));
            client.DeleteFile(path);
            Assert.False(client.IsFileExist(path));
        }

        [Fact]
        public void UploadsThenDownloadsAFileInChunks()
        {
            byte[] data = new byte[200000];
            new Random(1).NextBytes(data);
            string path = Path.Combine(client.CreateTempDirectory(), "file");
            string fileID = client.OpenFileForUpload(path);
            client.UploadFile(fileID, new FileTransferInfo { Data = data.Take(150000).ToArray() });
            client.UploadFile(fileID, new FileTransferInfo { Data = data.Skip(150000).ToArray() });
            client.CloseFile(fileID);

            List<byte> downloaded = new List<byte>();
            fileID = client.OpenFileForDownload(path);
            byte[] chunk;
            while ((chunk = client.DownloadFile(fileID).Data).Length > 0)
            {
                Assert.True(chunk.Length < data.Length);
                downloaded.AddRange(chunk);
            }
            client.CloseFile(fileID);
            Assert.Equal(data, downloaded.ToArray());
            client.DeleteDirectory(Path.GetDirectoryName(path));
        }

        [Fact]
        public void RunsAProgramAsAUser()
        {
            long processID = client.CreateProcess("/bin/sh", "-c \"exit 3\"", "user", "password", false);
            Assert.True(client.WaitProcess(processID, 10000));
            Assert.Equal(3, client.GetExitCodeProcess(processID));
            client.CloseProcess(processID);
            Assert.Throws<FaultException<HyperVFault>>(() => client.GetExitCodeProcess(processID));

            string sh = Path.Combine(client.CreateTempDirectory(), "a b", "sh");
            client.CreateDirectory(Path.GetDirectoryName(sh));
            File.Copy("/bin/sh", sh);
            processID = client.CreateProcess(sh, "-c \"exit 4\"", "user", "password", false);
            Assert.True(client.WaitProcess(processID, 10000));
            Assert.Equal(4, client.GetExitCodeProcess(processID));
            client.CloseProcess(processID);
            client.DeleteDirectory(Path.GetDirectoryName(Path.GetDirectoryName(sh)));
        }

        [Fact]
        public void TerminatesAProgram()
        {
            long processID = client.CreateProcess("sleep", "30", "user", "password", true);
            Assert.Equal(259, client.GetExitCodeProcess(processID));
            client.TerminateProcess(processID);
            Assert.True(client.WaitProcess(processID, 10000));
            Assert.Equal(995, client.GetExitCodeProcess(processID));
            client.CloseProcess(processID);
        }

        [Fact]
        public void FailuresReachTheCallerAsFaultsAndTheSessionGoesOn()
        {
            Assert.Throws<FaultException<HyperVFault>>(() => client.DownloadFile("unknown"));
            FaultException<HyperVFault> fault = Assert.Throws<FaultException<HyperVFault>>(() => client.OpenFileForDownload("/missing/file"));
            Assert.Contains("/missing/file", fault.Detail.Message);
            Assert.Throws<FaultException<HyperVFault>>(() => client.CreateProcess("/bin/true", "", "", "", false));
            Assert.Throws<FaultException<HyperVFault>>(() => client.CreateProcess("/missing/program", "", "user", "password", false));
            Assert.Equal(HyperVRemoteToolsConstants.Version, client.GetVersion());
        }
    }
}
