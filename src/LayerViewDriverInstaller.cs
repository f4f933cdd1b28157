using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using LayerView;

namespace LayerView
{
  /// <summary>
  /// Runs the installer executable that matches the processor to install, uninstall or start the
  /// capture driver, and tracks that process.
  /// </summary>
  public class LayerViewDriverInstaller
  {
    const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
    const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
    const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
    const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

	  [DllImport("kernel32.dll")]
	  static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

	  private struct SYSTEM_INFO
	  {
		  public ushort wProcessorArchitecture;
		  public ushort wReserved;
		  public uint dwPageSize;
		  public IntPtr lpMinimumApplicationAddress;
		  public IntPtr lpMaximumApplicationAddress;
		  public UIntPtr dwActiveProcessorMask;
		  public uint dwNumberOfProcessors;
		  public uint dwProcessorType;
		  public uint dwAllocationGranularity;
		  public ushort wProcessorLevel;
		  public ushort wProcessorRevision;
	  };

    public LayerViewDriverInstaller(){}
    /// <summary>
    /// The finalizer kills an installer process that is still running so it does not outlive this
    /// object.
    /// </summary>
    ~ LayerViewDriverInstaller()
    {
      if (m_process != null)
      {
        try{m_process.Kill();}
        catch (Exception){}
        m_process.Close();
      }
    }
    /// <summary>
    /// The driver counts as installed when it can be opened; it is closed again right away.
    /// </summary>
    static public bool IsDriverInstalled()
    {
      LayerViewDriver ld = new LayerViewDriver();
      bool bInstalled = ld.OpenDriver();
      ld.CloseDriver();
      return bInstalled;
    }
    static public bool StartDriver()
    {
      Process p = GetInstallDriverProcess("-start");
      if (p != null)
      {
        try
        {
          // Waits at most 60 seconds; a process still running after that is killed and counted as
          // a failure.
          p.WaitForExit(60000);
        }
        catch (Exception ex)
        {
          System.Console.WriteLine("Error starting driver: " + ex);
          System.Console.WriteLine(ex.StackTrace);
        }
        if (!p.HasExited)
          p.Kill();
        // The installer reports success with exit code 234, and StartDriver treats any other code
        // as failure.
        bool bStarted = p.HasExited && p.ExitCode == 234;
        p.Close();
        return bStarted;
      }
      return false;
    }

    public bool Complete
    {
      // True when nothing was started, so a failed start reads as complete.
      get{return m_process == null || m_process.HasExited;}
    }
    public bool Success
    {
      // Read only once Complete is true, because ExitCode throws while the process is still
      // running.
      get{return m_process != null && m_process.ExitCode == 234;}
    }
    public bool StartUninstall()
    {
      return RunInstallDriverProcess(false);
    }

    public bool StartInstall()
    {
      return RunInstallDriverProcess(true);
    }
    public void Stop()
    {
      if (m_process != null && !m_process.HasExited)
        m_process.Kill();
    }
    private bool RunInstallDriverProcess(bool bInstall)
    {
      // Only one installer process is tracked at a time, so any earlier one is killed and
      // released first.
      Stop();
      if (m_process != null)
        m_process.Close();
      // No arguments means install.
      m_process = GetInstallDriverProcess(bInstall ? "" : "-uninstall");
      return m_process != null;
    }
    static private Process GetInstallDriverProcess(String args)
    {
      SYSTEM_INFO sysinfo = new SYSTEM_INFO();
      GetNativeSystemInfo(ref sysinfo);
      // GetNativeSystemInfo reports the real processor even in a 32-bit process under WOW64, so a
      // 64-bit system gets the 64-bit installer; every other architecture gets the 32-bit one.
      String installApp = (sysinfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64 ? "layerviewinstall64.exe" : "layerviewinstall.exe");
      ProcessStartInfo psiTouchThrottle = new ProcessStartInfo(installApp, args);
      psiTouchThrottle.CreateNoWindow = true;
      psiTouchThrottle.ErrorDialog = false;
      psiTouchThrottle.WindowStyle = ProcessWindowStyle.Hidden;
      try
      {
        // Returns null when the executable cannot be started, for example when it is not found.
        return Process.Start(psiTouchThrottle);
      }
      catch (Exception ex)
      {
        System.Console.WriteLine(ex);
        System.Console.WriteLine(ex.StackTrace);
        return null;
      }
    }
    Process m_process = null;
  }
}
