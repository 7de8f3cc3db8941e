/*
 * Wraps a COM shell link object to write and read Windows shortcut (.lnk) files through the ANSI
 * IShellLinkA and IPersistFile interfaces declared here. The constructor creates one link object
 * that every later call reuses. CreateLink sets the link's fields and saves them to a file.
 * GetLinkInfo loads a file into the link and copies each field into buffers that the read-only
 * properties expose. GetSystemFolderPath does not use the link and turns a special-folder id into
 * a path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NordaRio
{
  public class CShellLink
  {
    private const int MAX_PATH = 260;

    /// <summary>
    /// Created once per instance and shared by CreateLink and GetLinkInfo, so a load or save leaves
    /// its state in place for the next call.
    /// </summary>
    private IShellLinkA link;
    /// <summary>
    /// These buffers stay null until GetLinkInfo succeeds, and the string properties call ToString
    /// on them, so reading a property earlier throws NullReferenceException.
    /// </summary>
    private StringBuilder m_sExeName;
    private StringBuilder m_sExeArgs;
    private StringBuilder m_sWorkDir;
    private StringBuilder m_sDesc;
    private StringBuilder m_sIconFile;
    private int m_lIconIdx;
    private int m_lShowCmd;
    private short m_iHotKey;

    [DllImport("ole32", EntryPoint = "CoTaskMemFree", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern void CoTaskMemFree(IntPtr hMem);

    [DllImport("Shell32", EntryPoint = "SHGetPathFromIDListA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder szPath);

    [DllImport("Shell32", EntryPoint = "SHGetSpecialFolderLocation", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, ref IntPtr ppidl);

    public CShellLink()
    {
      // The COM class is resolved from its CLSID and cast to IShellLinkA; the cast throws if the
      // object lacks that interface.
      Type shellLinkType = Type.GetTypeFromCLSID(new Guid("00021401-0000-0000-C000-000000000046"));
      link = (IShellLinkA)Activator.CreateInstance(shellLinkType);
    }

    public string ExeName
    {
      get { return m_sExeName.ToString(); }
    }

    public string ExeArgs
    {
      get { return m_sExeArgs.ToString(); }
    }

    public string WorkingDir
    {
      get { return m_sWorkDir.ToString(); }
    }

    public string Description
    {
      get { return m_sDesc.ToString(); }
    }

    public string IconFile
    {
      get { return m_sIconFile.ToString(); }
    }

    public int IconIndex
    {
      get { return m_lIconIdx; }
    }

    public int ShowCommand
    {
      get { return m_lShowCmd; }
    }

    public void GetHotKeyInfo(ref byte bModifier, ref byte bKey)
    {
      // The high byte is the modifier and the low byte the key, e.g. 0x0341 gives modifier 3 and
      // key 0x41.
      bModifier = Convert.ToByte(m_iHotKey >> 8);
      bKey = Convert.ToByte(m_iHotKey & 255);
    }

    public string GetSystemFolderPath(IntPtr hwnd, int Id)
    {
      IntPtr pidl = IntPtr.Zero;
      StringBuilder path = new StringBuilder(MAX_PATH);
      // A zero return means success, and only then is the returned item list freed; any failure
      // gives an empty string.
      if (SHGetSpecialFolderLocation(hwnd, Id, ref pidl) == 0)
      {
        string result = SHGetPathFromIDList(pidl, path) != 0 ? path.ToString() : "";
        CoTaskMemFree(pidl);
        return result;
      }
      return "";
    }

    public bool CreateLink(string sLinkDesc, string sLinkFile, string sExeFile, string sWorkDir, string sExeArgs = "", string sIconExe = "", int IconIdx = 0, short iHotKey = 0, SHOW eShow = SHOW.Normal)
    {
      bool result = false;
      try
      {
        // The folder is everything before the last backslash and is created before the
        // empty-argument check; a path with no backslash makes Substring throw, which the catch
        // turns into false.
        string linkFolder = sLinkFile.Substring(0, sLinkFile.LastIndexOf("\\"));
        if (!Directory.Exists(linkFolder))
        {
          Directory.CreateDirectory(linkFolder);
        }
        if (sLinkFile.Length == 0 || sExeFile.Length == 0)
        {
          return result;
        }

        // Both interfaces are views of the same object: the setters build the shortcut in memory
        // and Save writes it to sLinkFile.
        IPersistFile persistFile = (IPersistFile)link;
        link.SetPath(sExeFile);
        if (sIconExe == "")
        {
          sIconExe = sExeFile;
        }
        sIconExe = InstallUtils.getMainAppPath() + "IXVEVO Support Assistant.ico";
        link.SetIconLocation(sIconExe, IconIdx);
        link.SetShowCmd((int)eShow);
        link.SetHotkey(iHotKey);
        link.SetWorkingDirectory(sWorkDir);
        link.SetArguments(sExeArgs);
        link.SetDescription(sLinkDesc);
        link.Resolve(IntPtr.Zero, 4);
        persistFile.Save(sLinkFile, 0);
        return true;
      }
      catch
      {
      }
      // Reached only through the catch, so any COM or file failure shows up as false.
      return result;
    }

    public bool GetLinkInfo(string sLinkFile)
    {
      try
      {
        if (sLinkFile.Length == 0)
        {
          return false;
        }
        // A missing file returns false and leaves the previous buffers untouched.
        if (File.Exists(sLinkFile))
        {
          ((IPersistFile)link).Load(sLinkFile, 0);

          WIN32_FIND_DATAA findData = default(WIN32_FIND_DATAA);
          m_sExeName = new StringBuilder(MAX_PATH);
          // Each buffer is sized to MAX_PATH characters and that size is passed as the count, so
          // the call knows the buffer's limit.
          link.GetPath(m_sExeName, MAX_PATH, ref findData, 2);

          m_sWorkDir = new StringBuilder(MAX_PATH);
          link.GetWorkingDirectory(m_sWorkDir, MAX_PATH);

          m_sExeArgs = new StringBuilder(MAX_PATH);
          link.GetArguments(m_sExeArgs, MAX_PATH);

          m_sDesc = new StringBuilder(MAX_PATH);
          link.GetDescription(m_sDesc, MAX_PATH);

          link.GetHotkey(ref m_iHotKey);

          m_sIconFile = new StringBuilder(MAX_PATH);
          link.GetIconLocation(m_sIconFile, MAX_PATH, ref m_lIconIdx);

          link.GetShowCmd(ref m_lShowCmd);

          return true;
        }
      }
      catch
      {
      }
      return false;
    }

    public class CLSID
    {
      public int Data1;
      public short Data2;
      public short Data3;
      public byte[] Data4;

      public CLSID()
      {
        Data4 = new byte[9];
      }
    }

    [ComImport]
    [Guid("0000010b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IPersistFile
    {
      void GetClassID(ref CLSID pClassID);
      void IsDirty();
      void Load([MarshalAs(UnmanagedType.BStr)] string pszFileName, int dwMode);
      void Save([MarshalAs(UnmanagedType.BStr)] string pszFileName, int fRemember);
      void SaveCompleted([MarshalAs(UnmanagedType.BStr)] string pszFileName);
      void GetCurFile([In] [MarshalAs(UnmanagedType.BStr)] ref string ppszFileName);
    }

    [ComImport]
    [Guid("000214EE-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellLinkA
    {
      void GetPath([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszFile, int cch, ref WIN32_FIND_DATAA pfd, int fFlags);
      void GetIDList(ref IntPtr ppidl);
      void SetIDList(IntPtr pidl);
      void GetDescription([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszName, int cch);
      void SetDescription([MarshalAs(UnmanagedType.LPStr)] string pszName);
      void GetWorkingDirectory([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszDir, int cch);
      void SetWorkingDirectory([MarshalAs(UnmanagedType.LPStr)] string pszDir);
      void GetArguments([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszArgs, int cch);
      void SetArguments([MarshalAs(UnmanagedType.LPStr)] string pszArgs);
      void GetHotkey(ref short pwHotkey);
      void SetHotkey(short wHotkey);
      void GetShowCmd(ref int piShowCmd);
      void SetShowCmd(int iShowCmd);
      void GetIconLocation([Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszIconPath, int cch, ref int piIcon);
      void SetIconLocation([MarshalAs(UnmanagedType.LPStr)] string pszIconPath, int iIcon);
      void SetRelativePath([MarshalAs(UnmanagedType.LPStr)] string pszPathRel, int dwReserved);
      void Resolve(IntPtr hwnd, int fFlags);
      void SetPath([MarshalAs(UnmanagedType.LPStr)] string pszFile);
    }

    /// <summary>
    /// The values are distinct bits, so they combine with bitwise OR, e.g. SHIFT|CTRL is 3.
    /// </summary>
    public enum MODIFIER
    {
      NONE = 0,
      SHIFT = 1,
      CTRL = 2,
      ALT = 4,
      EXT = 8,
    }

    /// <summary>
    /// Passed to SetShowCmd as its integer value; Normal is the CreateLink default.
    /// </summary>
    public enum SHOW
    {
      Maximized = 3,
      Normal = 5,
      Minimized = 7,
    }

    /// <summary>
    /// Layout filled by GetPath: each time field is one 64-bit value, and the name fields are
    /// fixed-length ANSI character arrays of MAX_PATH and 14.
    /// </summary>
    public struct WIN32_FIND_DATAA
    {
      public int dwFileAttributes;
      public long ftCreationTime;
      public long ftLastAccessTime;
      public long ftLastWriteTime;
      public int nFileSizeHigh;
      public int nFileSizeLow;
      public int dwReserved0;
      public int dwReserved1;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
      public string cFileName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
      public string cAlternate;
    }
  }
}
