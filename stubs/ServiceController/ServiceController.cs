// Stand-in for the Windows service manager, which can't be had here: System.ServiceProcess.ServiceController
// with the members the controller and dalvoNor call, over mono-service. A service counts as installed when
// its exe stands in the install folder (the folder of this library), and as running when mono-service's lock
// file there (NAME.lock) names a live process. Start runs mono-service for it there; Stop sends SIGTERM.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private static readonly string FInstallFolder = Path.GetDirectoryName(new Uri(typeof(ServiceController).Assembly.CodeBase).LocalPath);
        private readonly string FName;

        public ServiceController(string name) : this(name, ".") { }

        public ServiceController(string name, string machineName)
        {
            FName = name;
            MachineName = machineName;
        }

        public string MachineName { get; private set; }

        private string ExeFile { get { return Path.Combine(FInstallFolder, FName + ".exe"); } }
        private string LockFile { get { return Path.Combine(FInstallFolder, FName + ".lock"); } }

        public ServiceControllerStatus Status
        {
            get
            {
                if (MachineName != "." && !string.Equals(MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Cannot open Service Control Manager on computer '" + MachineName + "'.");
                if (!File.Exists(ExeFile))
                    throw new InvalidOperationException("Service " + FName + " was not found on computer '" + MachineName + "'.");
                return RunningProcess() == null ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;
            }
        }

        public bool CanStop { get { return Status == ServiceControllerStatus.Running; } }

        private Process RunningProcess()
        {
            int pid;
            if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out pid))
                return null;
            try
            {
                Process process = Process.GetProcessById(pid);
                return process.HasExited ? null : process;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("An instance of the service is already running.");
            File.Delete(LockFile); // a stale lock file left by a stopped service makes mono-service refuse to start
            var start = new ProcessStartInfo("mono-service", "-l:\"" + LockFile + "\" -d:\"" + FInstallFolder + "\" \"" + ExeFile + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = FInstallFolder
            };
            Process.Start(start).WaitForExit();
        }

        public void Stop()
        {
            Process process = RunningProcess();
            if (process == null)
                throw new InvalidOperationException("The service has not been started.");
            Process.Start(new ProcessStartInfo("kill", "-TERM " + process.Id) { UseShellExecute = false }).WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public void Refresh() { }

        public void Close() { }
    }
}
