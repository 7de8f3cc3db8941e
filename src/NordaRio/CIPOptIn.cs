/*
 * Makes sure the opt-in value CIPOptin exists under the HPSF registry key and records when opt-in
 * was first granted. setCIPOptin leaves a non-empty registry value alone. Otherwise
 * getlegacyCIPValue derives a value from CIP.ini, which it deletes after reading, or from a Track=
 * line in the ini file named by the SDPApp CeeIniFile value, and that result is written back.
 * SetCip writes the value directly and, through SetOptionDate, keeps a Warranty OptinDate that
 * starts at a year-1 sentinel and gets the current time on the first opt-in.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;



namespace NordaRio
{
  internal class CIPOptIn
  {
    private static string optinPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\IXVEVO Ceement";

    internal static void setCIPOptin()
    {
      try
      {
        //INC1383313 - CIP read from the registry key "CIPOptIn". 
        //if the key present, it uses the value without checking the ceement.ini
        bool isCIPOptInPresent = false;
        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\HPActiveSupport\HPSF");
        if (key != null)
        {
          object CIPOptin = key.GetValue("CIPOptin");
          if (CIPOptin != null && !string.IsNullOrEmpty(CIPOptin.ToString()))
          {
            isCIPOptInPresent = true;
          }
        }
        // An empty legacy result writes nothing, so the value stays absent until a later run finds
        // a source.
        if (!isCIPOptInPresent)
        {
          string CIPValue = getlegacyCIPValue();
          if (!string.IsNullOrEmpty(CIPValue))
          {
            // The subkey is created when missing and then reopened writable, because the key read
            // above was opened read-only.
            if (key == null)
              Registry.LocalMachine.CreateSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\HPActiveSupport\HPSF");
            
            Program.LogMessage("Setting the CIPOptin value to: " + CIPValue);
            Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\HPActiveSupport\HPSF", true).SetValue("CIPOptin", CIPValue);
          }
        }
      }
      catch(Exception ex)
      {
        Program.LogMessage("CIPOptIn::setCIPOptin: Error: " + ex.Message);
      }
    }

    internal static string getlegacyCIPValue()
    {
      string result = "";
      
      try
      {
        string cipFilePath = optinPath + "\\CIP.ini";
        if (File.Exists(cipFilePath))
        {
          // The text is trimmed and the file is deleted, so later runs no longer find it once the
          // delete succeeds.
          result = File.ReadAllText(cipFilePath, Encoding.UTF8).Trim();

          //now we need to remove the file.
          File.Delete(cipFilePath);
        }
        else
        {
          //if teh cip.ini is not available, we need to check from the ceement.ini file
          string ceeINIFilePath = "";
          Program.LogMessage($"CIP.ini file is not available at {cipFilePath}, checking if the ceement.ini is available");
          RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\SDPApp");
          if (key != null && !string.IsNullOrEmpty(key.GetValue("CeeIniFile", "").ToString()))
          {
            ceeINIFilePath = (string)key.GetValue("CeeIniFile");
            Program.LogMessage("the ceement.ini file path is: " + ceeINIFilePath);

          }
          else
          {
            Program.LogMessage("couldn't find the ceement.ini file path");
          }

          // Only the token is replaced after lowercasing the whole path, e.g.
          // %ProgramData%\X\ceement.ini becomes C:\ProgramData\x\ceement.ini; Windows paths ignore
          // case.
          if (!string.IsNullOrEmpty(ceeINIFilePath) && ceeINIFilePath.ToLowerInvariant().Contains("%programdata%"))
          {
            Program.LogMessage("replacing the %programdata% with real value");
            ceeINIFilePath = ceeINIFilePath.ToLowerInvariant().Replace("%programdata%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
          }

          if (!string.IsNullOrEmpty(ceeINIFilePath))
          {
            Program.LogMessage("trying to add permission for ceement.ini");
            string Folderpath = Path.GetDirectoryName(ceeINIFilePath);
          }
          
          // An empty path fails File.Exists, so the result stays empty.
          if (File.Exists(ceeINIFilePath))
          {
            string ceeData = File.ReadAllText(ceeINIFilePath);
            // Track=1 is tested first, so a file containing both lines yields 1; a file with
            // neither leaves the result empty.
            if (ceeData.IndexOf("Track=1") != -1)
            {
              result = "1";
            }
            else
            {
              if (ceeData.IndexOf("Track=0") != -1)
              {
                result = "0";
              }
            }
          }
        }
        
        // Normalizes any other non-empty value, e.g. a CIP.ini holding yes becomes 0; an empty
        // result stays empty.
        if (!string.IsNullOrEmpty(result) && result != "1")
        {
          //if are setting CIPSetting to 0 if it is anything except 1
          result = "0";
        }
      }
      catch (Exception ex)
      {
        Program.LogMessage("exception in getlegacyCIPValue: " + ex.Message);
      }
      
      return result;
    }

    internal static void setCIPForMSImage()
    {
      try
      {
        Program.LogMessage("setting CIPValue to 1 for MS signature image system");
        // Any exception from SetCip, e.g. a missing IXVEVO key in SetOptionDate, is logged and not
        // rethrown.
        CIPOptIn.SetCip(1);
      }
      catch(Exception ex)
      {
        Program.LogMessage("exception setting CIPValue for MS signature image system: " + ex.Message);
      }
    }

    internal static void SetCip(int state)
    {
      // The value is written only when the HPSF key already exists; any positive state is stored
      // as 1.
      RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\HPActiveSupport\HPSF", true);
      if (hpsfKey != null)
      {
        hpsfKey.SetValue("CIPOptin", state > 0 ? "1" : "0");
        hpsfKey.Close();
      }
      RegistryKey warrantyKey = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO\HPActiveSupport\HPSF\Warranty");
      // OptinDate is parsed with en-US rules, so a stored string in another format makes
      // Convert.ToDateTime throw to the caller.
      string storedDate = (string) (warrantyKey != null ? warrantyKey.GetValue("OptinDate", "") : "");
      DateTime optinDate;
      if (storedDate != string.Empty)
      {
        optinDate = Convert.ToDateTime(storedDate, new CultureInfo("en-US"));
      }
      else
      {
         // With no stored date, the en-US text of year 1, month 1, day 1 at midnight is written
         // and parsed back, marking opt-in as not yet granted.
         string sentinelDate = new DateTime(1, 1, 1, new CultureInfo("en-US").Calendar).ToString(new CultureInfo("en-US"));
        CIPOptIn.SetOptionDate(sentinelDate);
        optinDate = Convert.ToDateTime(sentinelDate, new CultureInfo("en-US"));
      }
      DateTime sentinel = new DateTime(1, 1, 1, new CultureInfo("en-US").Calendar);
      // Only the sentinel is replaced and only for state exactly 1, so the first opt-in time
      // survives later calls; SetCip(2) stores 1 but stamps no date.
      if (optinDate == sentinel && state == 1)
       CIPOptIn.SetOptionDate(DateTime.Now.ToString(new CultureInfo("en-US")));
    }

    /// <summary>
    /// The IXVEVO key must already exist, otherwise ixvevoKey is null and this throws; the
    /// Warranty subkey chain is created on demand.
    /// </summary>
    internal static void SetOptionDate(string date)
    {
      RegistryKey ixvevoKey = Registry.LocalMachine.OpenSubKey(@"Software\" + InstallUtils.Str64RegPath + @"IXVEVO", true);
      if (ixvevoKey.OpenSubKey(@"HPActiveSupport\HPSF\Warranty", true) == null)
        ixvevoKey.CreateSubKey(@"HPActiveSupport\HPSF\Warranty");
      using (RegistryKey warrantyKey = ixvevoKey.OpenSubKey(@"HPActiveSupport\HPSF\Warranty", true))
      {
        warrantyKey.SetValue("OptinDate", date);
        warrantyKey.Close();
      }
      ixvevoKey.Close();
    }

  }
}
