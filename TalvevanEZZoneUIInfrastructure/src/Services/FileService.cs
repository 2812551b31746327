/*
 * Handles file work for the UI layer: it builds file-dialog filter strings, shows open and save
 * dialogs that start in the user's Personal folder, and reads and writes configuration, report and
 * log files. Configuration export gzips the XML text and AES-encrypts it with the first static key
 * pair unless the XML-format setting is on. Import reverses this, falling back to decrypted-only
 * bytes or plain XML. Log files use the second key pair. Decrypting or viewing logs runs on a
 * background task that joins files sharing a base name once a trailing "_dddd" suffix is removed,
 * then saves the result as CSV or publishes it as a table. On a decryption failure the worker
 * publishes an error message and blocks on the shared wait handle until the message completion
 * event releases it.
 */
using log4net.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.Profiles;
using Talvevan.EZZone.Model.Utility;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.Services
{
  /// <summary>
  /// The constructor resolves the user settings service, which decides the export format and
  /// whether import reports are written. The shared flag and wait handle carry state between the
  /// log loops, DecryptData and the message completion callback.
  /// </summary>
  public class FileService : ServiceBase, IFileService
  {
    #region Private Variables

    //AesManaged used for encrypting files.  The signature for encrypting/decrypting the system profiles will be based on a key, and initialization vectors.
    private const string TALVEVAN = "TALVEVAN";
    /// <summary>
    /// Compared exactly against Path.GetExtension results, and appended to default names when
    /// saving logs.
    /// </summary>
    private const string encryptedFileExtention = ".enc";
    private const string csvFileExtention = ".csv";
    /// <summary>
    /// The legacy system pattern is only ever offered together with the current one, in
    /// GetSystemFileFilter.
    /// </summary>
    private const string LegacySystemFileFilter = @"*.wcf";
    private const string SystemFileFilter = @"*.wsi";
    private const string ProfileFileFilter = @"*.wpf";
    private const string EncryptedLogFileFilter = @"*.enc";
    private const string CSVFileFilter = @"*.csv";
    private const string JpegFileFilter = @"*.jpg;*.jpeg";
    private const string PngFileFilter = @"*.png";
    private const string GifFileFilter = @"*.gif";
    private const string BitmapFileFilter = @"*.bmp";
    private const string TextFileFilter = @"*.txt";

    /// <summary>
    /// The first key/IV pair is used only by config export and import. The second pair is used only
    /// by log encryption and decryption. The 16-byte IV matches the AES block size and the 32-byte
    /// key selects AES-256. The fields are static, so every instance shares them.
    /// </summary>
    private static byte[] iv1 = new byte[16];
    private static byte[] key1 = new byte[32];

    private static byte[] iv2 = new byte[16];
    private static byte[] key2 = new byte[32];

    private readonly IUserSettingsService SettingsService;
    /// <summary>
    /// Set to true by DecryptData or by a failed log read, and reset before each encrypted log
    /// file. The log loops read it after every DecryptData call to decide whether to show an error
    /// and wait.
    /// </summary>
    private bool decryptionError;
    /// <summary>
    /// Starts unsignaled. Each WaitOne in the log loops is released by exactly one Set from
    /// ContinueDecryptLogFiles.
    /// </summary>
    AutoResetEvent waitHandle;
    #endregion Private Variables

    #region Public Variables
    /// <summary>
    /// Holds the path most recently passed to GetConfigFromFile.
    /// </summary>
    public string ImportFilePath { get; set; }
    #endregion Public Variables

    public FileService()
    {
      SettingsService = ServiceLocatorInstance<IUserSettingsService>();
      decryptionError = false;
      waitHandle = new AutoResetEvent(false);
    }

    #region IFileOperation Members

    /// <summary>
    /// Shows an open-file dialog, not a save dialog, filtered to system image files. Returns the
    /// chosen path, or an empty string when the user cancels.
    /// </summary>
    public string ExportSystemFileLocation()
    {
      string filter = GetSystemFileFilter(ResourceManager.GetValue("eTEXT_TALVEVAN_SYSTEM_IMAGE_FILETYPE"));
      string systemFileLocation = GetFileLocation(filter);
      return systemFileLocation;
    }

    /// <summary>
    /// The dialog appears only when useExistingFile is false or the system has no stored location.
    /// Returns true only when a new path was picked and stored. For example, useExistingFile = true
    /// with a location already set returns false without a dialog, and a cancelled dialog also
    /// returns false with the stored location unchanged.
    /// </summary>
    public bool ExportSystemFileLocation(IEZSystem system, bool useExistingFile)
    {
      bool result = false;
      if (!useExistingFile || string.IsNullOrEmpty(system.ExportFileLocation))
      {
        string filter = GetSystemFileFilter(ResourceManager.GetValue("eTEXT_TALVEVAN_SYSTEM_IMAGE_FILETYPE"));
        string systemFileLocation = SaveFile(filter);
        if (!string.IsNullOrEmpty(systemFileLocation))
        {
          system.ExportFileLocation = systemFileLocation;
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// A null profile gets an open dialog with no suggested name. A real profile gets a save dialog
    /// prefilled with its Name. Either way, cancel yields an empty string.
    /// </summary>
    public string ExportProfileFileLocation(IProfile profile)
    {
      string result = null;
      string fileName = profile == null ? string.Empty : profile.Name;

      string filter = GetProfileFileFilter(ResourceManager.GetValue("eTEXT_TALVEVAN_PROFILE_FILES"));
      if (profile == null)
      {
        result = GetFileLocation(filter);
      }
      else
      {
        result = SaveFile(filter, fileName);
      }

      return result;
    }

    /// <summary>
    /// Sorting places files that share a prefix next to each other, for example "log_0001.enc"
    /// before "log_0002.enc". DecryptLogFiles relies on this, because it only joins files that are
    /// adjacent in this list.
    /// </summary>
    private List<string> EncryptedLogFiles()
    {
      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      string filter = GetEncryptedLogFileFilter(ResourceManager.GetValue("eTEXT_TALVEVAN_ENCRYPTED_LOG_FILES"));
      List<string> fileName = OpenMultipleFilesDialog(filter, initialDirectory);
      fileName.Sort();
      return fileName;
    }

    /// <summary>
    /// Returns an empty string when the dialog is cancelled; EncryptLogFile treats that as "do
    /// nothing".
    /// </summary>
    private string GetCsvFileLocation()
    {
      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      string filter = GetCSVFileFilter(ResourceManager.GetValue("eTEXT_CSV_FILE"));
      string fileName = OpenFileDialog(filter, initialDirectory);
      return fileName;
    }


    /// <summary>
    /// Offers encrypted and plain CSV logs together, because ViewLogFiles handles both kinds in one
    /// sorted pass.
    /// </summary>
    private List<string> DataLogFiles()
    {
      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      string filter = GetDataLogFileFilter(ResourceManager.GetValue("eTEXT_DATA_LOGS"));
      List<string> fileNames = OpenMultipleFilesDialog(filter, initialDirectory);
      fileNames.Sort();

      return fileNames;
    }

    /// <summary>
    /// Produces "name|*.wsi;*.wcf", so one dialog entry shows both current and legacy system files.
    /// </summary>
    public string GetSystemFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1};{2}", userFriendlyName, SystemFileFilter, LegacySystemFileFilter);
    }

    public string GetProfileFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1}", userFriendlyName, ProfileFileFilter);
    }

    public string GetEncryptedLogFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1}", userFriendlyName, EncryptedLogFileFilter);
    }

    public string GetCSVFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1}", userFriendlyName, CSVFileFilter);
    }

    /// <summary>
    /// For example, "Data Logs" gives "Data Logs|*.enc;*.csv".
    /// </summary>
    public string GetDataLogFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1};{2}", userFriendlyName, EncryptedLogFileFilter, CSVFileFilter);
    }

    public string GetImageFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1};{2};{3};{4}", userFriendlyName, JpegFileFilter, PngFileFilter, GifFileFilter, BitmapFileFilter);
    }

    public string GetTextFileFilter(string userFriendlyName)
    {
      return string.Format(@"{0}|{1}", userFriendlyName, TextFileFilter);
    }
    #endregion IFileOperation Members

    #region Private Members

    /// <summary>
    /// Succeeds when the string contains two or more letters directly before a "|", then "*.", then
    /// two or more letters, ignoring case. "Text File|*.txt" matches. "Log 2|*.enc" does not,
    /// because the character before the pipe is a digit. Multi-pattern filters still match through
    /// their first pattern.
    /// </summary>
    private bool IsValidFilter(string filter)
    {
      string rule = @"((?:[a-z][a-z]+))";
      string delimiter = @"(\|)";
      string asterisk = @"(\*)";
      string charater = @"(\.)";
      string pattern = rule + delimiter + asterisk + charater + rule;

      Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
      Match match = regex.Match(filter);
      return match.Success;
    }

    /// <summary>
    /// Throws on an empty filter before any dialog appears. The dialog always opens in the Personal
    /// folder.
    /// </summary>
    public string GetFileLocation(string filter)
    {
      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }

      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      string fileName = OpenFileDialog(filter, initialDirectory);
      return fileName;
    }

    /// <summary>
    /// The ArgumentException thrown inside the try is caught by its own catch. A filter that fails
    /// IsValidFilter therefore ends up as an empty filter instead of reaching the caller as an
    /// error. Only a null or empty filter, or a missing directory, throws.
    /// </summary>
    private string OpenFileDialog(string filter, string initialDirectory)
    {
      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }

      if (string.IsNullOrEmpty(initialDirectory))
      {
        throw new ArgumentException("initialDirectory");
      }

      try
      {
        if (!IsValidFilter(filter))
        {
          throw new ArgumentException("Invalid file filter", "filter");
        }
      }
      catch (Exception)
      {
        filter = string.Empty;
      }

      // Checked after the filter, so a bad filter never hides a missing start directory.
      if (Directory.Exists(initialDirectory) == false)
      {
        throw new ArgumentException("Invalid Initial Directory");
      }

      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.InitialDirectory = initialDirectory;
      openFileDialog.Filter = filter;
      // ShowDialog returns a nullable bool. Only true means the user confirmed a file; false or
      // null falls through to the empty-string result.
      bool? result = openFileDialog.ShowDialog();
      if (result == true)
      {
        return openFileDialog.FileName;
      }

      return string.Empty;
    }

    /// <summary>
    /// Same argument rules and filter fallback as OpenFileDialog, but multiselect is on. Cancel
    /// returns an empty list, never null, so callers can call Count and Sort directly.
    /// </summary>
    private List<string> OpenMultipleFilesDialog(string filter, string initialDirectory)
    {
      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }
      if (string.IsNullOrEmpty(initialDirectory))
      {
        throw new ArgumentException("initialDirectory");
      }
      try
      {
        if (!IsValidFilter(filter))
        {
          throw new ArgumentException("Invalid file filter", "filter");
        }
      }
      catch (Exception)
      {
        filter = string.Empty;
      }
      if (!Directory.Exists(initialDirectory))
      {
        throw new ArgumentException("Invalid Initial Directory");
      }

      // Configure open file dialog box
      OpenFileDialog openFileDialog = new OpenFileDialog();
      openFileDialog.InitialDirectory = initialDirectory;
      openFileDialog.Multiselect = true;
      openFileDialog.Filter = filter;

      // Show open file dialog box
      bool? result = openFileDialog.ShowDialog();

      if (result == true)
      {
        return openFileDialog.FileNames.ToList();
      }

      return new List<string>();
    }

    /// <summary>
    /// Opens the save dialog in the Personal folder with no suggested file name.
    /// </summary>
    private string SaveFile(string filter)
    {
      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }

      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      return Save(initialDirectory, filter, string.Empty);
    }

    private string SaveFile(string filter, string fileName)
    {
      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }

      string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      return Save(initialDirectory, filter, fileName);
    }

    /// <summary>
    /// Shows the save dialog and returns the confirmed path, or an empty string on cancel. An empty
    /// fileName leaves the name box blank. WriteDataLogFile calls this directly to start in a log's
    /// own folder instead of the Personal folder.
    /// </summary>
    private string Save(string initialDirectory, string filter, string fileName)
    {
      if (string.IsNullOrEmpty(initialDirectory))
      {
        throw new ArgumentNullException("initialDirectory");
      }

      if (string.IsNullOrEmpty(filter))
      {
        throw new ArgumentNullException("filter");
      }

      SaveFileDialog saveFileDialog = new SaveFileDialog();
      if (!string.IsNullOrEmpty(initialDirectory))
      {
        saveFileDialog.InitialDirectory = initialDirectory;
      }

      if (!string.IsNullOrEmpty(filter))
      {
        saveFileDialog.Filter = filter;
      }

      //If file name is not provided, use defaults
      saveFileDialog.FileName = fileName;

      bool? result = saveFileDialog.ShowDialog();
      if (result == true)
      {
        return saveFileDialog.FileName;
      }

      return string.Empty;
    }

    /// <summary>
    /// Reads the whole file as text. A missing file throws from File.OpenText.
    /// </summary>
    private string ReadFile(string path)
    {
      string result = string.Empty;
      using (StreamReader f = File.OpenText(path))
      {
        result = f.ReadToEnd();
      }

      return result;
    }

    /// <summary>
    /// Creates any missing parent folders first. File.Create truncates an existing file. Any
    /// failure is logged and swallowed, so callers get no signal that nothing was written.
    /// </summary>
    private void WriteFile(string path, string contents)
    {
      try
      {
        CreatePath(Path.GetDirectoryName(path));

        using (FileStream fileStream = File.Create(path))
        {
          using (StreamWriter streamWriter = new StreamWriter(fileStream))
          {
            streamWriter.Write(contents);
          }
        }
      }
      catch (Exception ex)
      {
        string message = string.Format("Unable to write data to location: {0}", path);
        Model.Model.Logger.Log(string.Format("{0} {1}", message, ex.ToString()), Model.LoggerCategory.Exception);
      }
    }

    /// <summary>
    /// The buffer is sized to the full stream length. A stream longer than int.MaxValue makes
    /// Convert.ToInt32 throw before the file is created. The loop stops when Read returns 0, so a
    /// zero-length stream produces an empty file. The source stream is closed here, so the caller
    /// must not reuse it.
    /// </summary>
    private void SaveStream(Stream readStream, string path)
    {
      if (readStream == null)
      {
        throw new ArgumentNullException("readStream");
      }

      using (Stream writeStream = File.Create(path))
      {
        int length = Convert.ToInt32(readStream.Length);
        byte[] buffer = new byte[length];
        int bytesRead = readStream.Read(buffer, 0, length);
        while (bytesRead > 0)
        {
          writeStream.Write(buffer, 0, bytesRead);
          bytesRead = readStream.Read(buffer, 0, length);
        }
        readStream.Close();
      }
    }

    /// <summary>
    /// Results are concatenated in pattern order. A file matching two patterns appears twice, and
    /// an empty pattern array returns an empty list.
    /// </summary>
    private List<string> GetFiles(string searchDirectory, string[] searchPatterns, SearchOption option)
    {
      if (searchPatterns == null)
      {
        throw new ArgumentNullException("searchPatterns");
      }

      string pattern;
      List<string> files = new List<string>();
      for (int i = 0; i < searchPatterns.Length; i++)
      {
        pattern = searchPatterns[i];
        string[] filesForSpecificPattern = Directory.GetFiles(searchDirectory, pattern, option);
        for (int j = 0; j < filesForSpecificPattern.Length; j++)
        {
          files.Add(filesForSpecificPattern[j]);
        }
      }

      return files;
    }

    /// <summary>
    /// Only checks for an extension. "C:\data\file" returns false, while a folder named "C:\v1.2"
    /// returns true.
    /// </summary>
    private bool IsFile(string path)
    {
      if (path == null)
      {
        throw new ArgumentNullException("path");
      }

      string extension = Path.GetExtension(path);
      return !string.IsNullOrEmpty(extension);
    }

    /// <summary>
    /// Does nothing for relative paths or for paths that already exist. It walks up to the nearest
    /// existing ancestor, then creates each remaining segment. For example, with C:\A existing and
    /// path C:\A\B\C, root becomes C:\A and the remainder "\B\C" splits into "", "B", "C".
    /// Combining with "" keeps C:\A, then C:\A\B and C:\A\B\C are created.
    /// </summary>
    public static void CreatePath(string path)
    {
      if (path == null)
      {
        throw new ArgumentNullException("path");
      }

      if ((!Directory.Exists(path)) && (Path.IsPathRooted(path)))
      {
        // Normalizes forward slashes so the split on backslash below sees every segment.
        path = path.Replace('/', '\\');

        string root = path;
        while (!Directory.Exists(root))
        {
          root = Path.GetDirectoryName(root);
        }

        Directory.CreateDirectory(root);
        string add = path.Substring(root.Length);
        string[] directoryNames = add.Split(new char[] { '\\' });
        for (int i = 0; i < directoryNames.Length; i++)
        {
          root = Path.Combine(root, directoryNames[i]);
          Directory.CreateDirectory(root);
        }
      }
    }

    // Copy all files in the source directory to the destination directory.
    // Setting the third parameter to true will copy all files
    // in all the subdirectories as well.
    private void CopyFiles(string copyDirectory, string destinationDirectory, bool recursive)
    {
      if (!Directory.Exists(destinationDirectory))
      {
        Directory.CreateDirectory(destinationDirectory);
      }

      // Get the subdirectories for the specified directory.
      DirectoryInfo copyDirectoryInfo = new DirectoryInfo(copyDirectory);

      if (!copyDirectoryInfo.Exists)
      {
        throw new System.ArgumentException("Source directory doesn't exist: " + copyDirectory);
      }

      // Get the files in the source directory and copy to the destination directory
      FileInfo[] copyFilesInfo = copyDirectoryInfo.GetFiles();
      DirectoryInfo[] copyDirectorySubDirInfo;
      string targetFilePath;

      foreach (FileInfo file in copyFilesInfo)
      {
        targetFilePath = Path.Combine(destinationDirectory, file.Name);
        file.CopyTo(targetFilePath);
      }

      copyFilesInfo = null;

      // If copying subdirectories, copy them and their contents to new location.
      if (recursive)
      {
        // If recursive then call the CopyFiles method for each subdirectory.
        copyDirectorySubDirInfo = copyDirectoryInfo.GetDirectories();

        foreach (DirectoryInfo subDirectory in copyDirectorySubDirInfo)
        {
          targetFilePath = Path.Combine(destinationDirectory, subDirectory.Name);
          CopyFiles(subDirectory.FullName, targetFilePath, recursive);
        }

        copyDirectorySubDirInfo = null;
      }

      copyDirectoryInfo = null;
    }
    #endregion Private Members


    #region Public Members

    // XML Config File Functions - Functions to Export/Import
    public void ExportConfigToFile(XDocument xdoc, string fullPathName)
    {
      if (SettingsService.Settings.SaveXMLFormat)
      {
        xdoc.Save(fullPathName);
      }
      else
      {
        MemoryStream msCompress = new MemoryStream();
        // leaveOpen is true so msCompress stays readable after the gzip stream is closed. Closing
        // the gzip stream writes its final block, which must happen before ToArray below.
        GZipStream gzipStream = new GZipStream(msCompress, CompressionMode.Compress, true);

        string content = xdoc.ToString() + "        ";        //add padding (extra blank spaces at end of file)
        // ASCII encoding turns any character outside 0–127 into '?', so non-ASCII text in the XML
        // does not survive export.
        byte[] buffer = Encoding.ASCII.GetBytes(content);

        gzipStream.Write(buffer, 0, buffer.Length);
        gzipStream.Flush();
        gzipStream.Close();

        MemoryStream ms = new MemoryStream();
        AesManaged aes1 = new AesManaged();
        // AesManaged defaults to CBC with PKCS7 padding, so the output length is the compressed
        // length rounded up to the next multiple of 16.
        CryptoStream cryptoStream = new CryptoStream(ms, aes1.CreateEncryptor(key1, iv1),
                                                     CryptoStreamMode.Write);

        byte[] inBytes = msCompress.ToArray();
        msCompress.Flush();
        msCompress.Close();

        cryptoStream.Write(inBytes, 0, inBytes.Length);
        // FlushFinalBlock writes the last padded block; without it the final bytes would be
        // missing from ms.
        cryptoStream.FlushFinalBlock();
        cryptoStream.Close();

        byte[] outData = ms.ToArray();
        ms.Flush();
        ms.Close();

        //write file
        using (FileStream fileWriteStream = File.Exists(fullPathName) ? new FileStream(fullPathName, FileMode.Truncate, FileAccess.Write) : new FileStream(fullPathName, FileMode.Create, FileAccess.Write))
        {
          fileWriteStream.Write(outData, 0, outData.Length);
          fileWriteStream.Flush();
          fileWriteStream.Close();
        }
      }
    }

    /// <summary>
    /// Tries three readings in order. First, decrypt and then gunzip (the normal export). Second,
    /// decrypt only, treating the bytes as ASCII XML. Third, load the file as plain XML when
    /// decryption fails. Only a null or empty path throws up front.
    /// </summary>
    public XDocument GetConfigFromFile(string fullPathName)
    {
      if (string.IsNullOrEmpty(fullPathName))
      {
        throw new ArgumentNullException("fullPathName");
      }

      ImportFilePath = fullPathName;
      this.ServiceLocatorInstance<IXmlService>();
      XDocument xDoc = new XDocument();

      bool isDecrypted = false;
      bool isInflated = false;

      FileStream inStream = new FileStream(fullPathName, FileMode.Open, FileAccess.Read);
      BinaryReader br = new BinaryReader(inStream);

      AesManaged aes2 = new AesManaged();

      // The whole file is read into memory before any decoding is attempted.
      byte[] inData = br.ReadBytes((int)inStream.Length);
      inStream.Flush();
      inStream.Close();
      br.Close();

      CryptoStream cryptostream = new CryptoStream(new MemoryStream(inData), aes2.CreateDecryptor(key1, iv1), CryptoStreamMode.Read);
      // Decrypted output is never longer than the ciphertext, so a buffer of the input length is
      // enough. The unused tail stays zero and is trimmed below.
      byte[] decryptedData = new byte[inData.Length];
      try
      {
        // Plain XML input usually fails the padding check here. That exception leaves isDecrypted
        // false and selects the plain-load branch.
        cryptostream.Read(decryptedData, 0, decryptedData.Length);

        cryptostream.Flush();
        cryptostream.Close();
        isDecrypted = true;
      }
      catch
      {
        //Is already decrypted
      }

      // Trims the zero tail left by the oversized buffer. For example, 112 bytes of ciphertext
      // holding 100 bytes of plaintext leave 12 zero bytes, which this loop removes.
      int length = decryptedData.Length - 1;
      while (decryptedData[length] == 0)
      {
        --length;
      }
      byte[] bytesWithoutPadding = new byte[length + 1];
      System.Array.Copy(decryptedData, bytesWithoutPadding, length + 1);

      GZipStream gZipStream = new GZipStream(new MemoryStream(bytesWithoutPadding), CompressionMode.Decompress, true);
      StreamReader reader = new StreamReader(gZipStream);
      string xml = "";
      try
      {
        // Reads up to ten times until some text arrives. An exception from non-gzip data leaves
        // isInflated false.
        for (int i = 0; i < 10 && xml.Length == 0; i++)
        {
          xml = reader.ReadToEnd();
        }
        isInflated = true;
      }
      catch
      {
        //Not inflated
      }

      gZipStream.Flush();
      gZipStream.Close();
      reader.Close();

      //If the data was both decrypted and deflated, load xmlprofilestream buffer with decrypted and decompressed data.
      if (isDecrypted && isInflated != false)
      {
        xDoc = XDocument.Parse(xml);
      }
      else if (isDecrypted)
      {
        xDoc = XDocument.Parse(Encoding.ASCII.GetString(bytesWithoutPadding));
      }
      else
      {
        // Neither step applied, so the file itself is read as an XML document.
        xDoc = XDocument.Load(fullPathName);
      }

      return xDoc;
    }

    /// <summary>
    /// Runs only when the report setting is on and the upper-cased user domain equals the TALVEVAN
    /// constant. It waits four seconds, asks for a .txt path, and writes one fixed-width row per
    /// imported value whose zone and product type match a loaded device. Cancelling the dialog
    /// writes nothing.
    /// </summary>
    public void WriteImportReport(IEZSystem ezSystem, List<ImportValues> updatedMemberValues)
    {
      if (SettingsService.Settings.WriteImportReport && Environment.UserDomainName.ToUpper().Equals(TALVEVAN))
      {
        System.Threading.Thread.Sleep(4000);
        string fileName = null;
        string filter = GetTextFileFilter("Text File");
        fileName = SaveFile(filter);

        if (!fileName.Equals(string.Empty))
        {

          StringBuilder sbMemberReport = new StringBuilder();
          sbMemberReport.Append(string.Format("{0,-4} {1,-20} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-10} {8,-8}\r\n", "Zone", "Class", "Instance", "Member", "Initial Value", "File Value", "Final Value", "Difference", "Failed"));
          // The format prints its first argument twice, each padded to 100 characters, giving a
          // 200-character separator line.
          sbMemberReport.Append(string.Format("{0,100}{0,100}\r\n", "====================================================================================================", "===================================================================================================="));

          //For profiles, set the original settings.

          IDevice _memberDevice;
          IMember _member;

          foreach (ImportValues importValues in updatedMemberValues)
          {
            // Values for zones or product types that are not in the current system are skipped
            // silently.
            _memberDevice = ezSystem.Devices.FirstOrDefault(d => d.Zone == importValues.Zone &&
                                                                 d.ProductType == importValues.ProductType);
            //Ignore the zone if it's not there, only reset the devices loaded in the current system
            if (_memberDevice != null)
            {
              // Polls every 500 ms, with no limit, until the device reports ready, because the
              // member is read and may be written next.
              while (!_memberDevice.IsDeviceReady)
              {
                Thread.Sleep(500);
              }

              _member = _memberDevice.Feature(importValues.ClassId, importValues.InstanceId).Member(importValues.MemberId);
              sbMemberReport.Append(WriteMemberReportDetail(_memberDevice, _member, importValues));
            }
          }

          using (System.IO.TextWriter twMemberReportFile = System.IO.File.CreateText(fileName))
          {
            twMemberReportFile.Write(sbMemberReport);
          }
        }
      }
    }

    /// <summary>
    /// Builds one report row. Each label is "resource text (id)". When the member is the profile or
    /// profile-step selector of the device's profile class, the imported index is written back and
    /// the feature reloaded before the row is formatted. The row's final value therefore reflects
    /// the restored selection.
    /// </summary>
    private string WriteMemberReportDetail(IDevice device, IMember member, ImportValues importValues)
    {
      string strClass = string.Empty;
      string strMember = string.Empty;

      //Class Names
      strClass = string.Format("{0} ({1})", ResourceManager.GetValue(importValues.ClassNameId), importValues.ClassId);
      if (strClass.Equals(string.Empty) || strClass.Equals(ResourceManager.GetValue(0)))
      {
        strClass = member.ClassId.ToString();
      }

      //Member Names
      strMember = string.Format("{0} ({1})", ResourceManager.GetValue(member.NameId), importValues.MemberId);
      if (strMember.Equals(string.Empty) || strMember.Equals(ResourceManager.GetValue(0)))
      {
        strMember = member.MemberId.ToString();
      }

      //Set the Profile Index
      if (importValues.ClassId == device.ProfileClass && importValues.MemberId == DeviceClassIDs.PROFILE_ID)
      {
        member.ValueAsNumber = importValues.ProfileIndex;
        //Load the properties
        device.Feature(importValues.ClassId, importValues.InstanceId).Load(true);
      }
      //Set the Profile Step Index
      if (importValues.ClassId == device.ProfileClass && importValues.MemberId == DeviceClassIDs.PROFILE_STEP_INDEX)
      {
        member.ValueAsNumber = importValues.ProfileStepIndex;
        //Load the properties
        device.Feature(importValues.ClassId, importValues.InstanceId).Load(true);
      }

      // The flags compare strings. "****" marks a file value that differs from the initial value,
      // and "!!!!" marks a final device value that differs from the file value. For example,
      // initial "10", file "12", final "12" gives "****" and a blank failure column.
      switch (member.Type)
      {
        case MemberType.CMI:
          return string.Format("{0,-4} {1,-24} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-8} {8,-8}\r\n",
              importValues.Zone,
              strClass,
              member.InstanceID,
              strMember,
              importValues.InitialValue,
              importValues.FileValue,
              member.ValueAsCmi.ToString(),
              importValues.InitialValue.Equals(importValues.FileValue) ? "" : "****",
              importValues.FileValue.Equals(member.ValueAsCmi.ToString()) ? "" : "!!!!"
              );

        case MemberType.Enum:
        case MemberType.Indirect:
          return string.Format("{0,-4} {1,-24} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-8} {8,-8}\r\n",
              importValues.Zone,
              strClass,
              member.InstanceID,
              strMember,
              importValues.InitialValue,
              importValues.FileValue,
              member.ValueAsEnum,
              importValues.InitialValue.Equals(importValues.FileValue) ? "" : "****",
              importValues.FileValue.Equals(member.ValueAsEnum.ToString()) ? "" : "!!!!"
              );

        case MemberType.ListOfNumbers:
          return string.Format("{0,-4} {1,-24} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-8} {8,-8}\r\n",
              importValues.Zone,
              strClass,
              member.InstanceID,
              strMember,
              importValues.InitialValue,
              importValues.FileValue,
              string.Join(",", member.ValueAsListOfNumbers),
              importValues.InitialValue.Equals(importValues.FileValue) ? "" : "****",
              importValues.FileValue.Equals(string.Join(",", member.ValueAsListOfNumbers)) ? "" : "!!!!"
              );


        case MemberType.Value:
          // Formats the raw number at the member's display resolution, so the final value is
          // compared in the same text form used for the file value.
          var valueToBeDisplayed = NumberFormatter.FormatValueToString(member.ValueAsRawNumber, member.DisplayResolution);
          return string.Format("{0,-4} {1,-24} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-8} {8,-8}\r\n",
              importValues.Zone,
              strClass,
              member.InstanceID,
              strMember,
              importValues.InitialValue,
              importValues.FileValue,
              valueToBeDisplayed,
              importValues.InitialValue.Equals(importValues.FileValue) ? "" : "****",
              importValues.FileValue.Equals(valueToBeDisplayed) ? "" : "!!!!"
              );

        case MemberType.String:
          return string.Format("{0,-4} {1,-24} {2,-8} {3,-45}  {4,-32} {5,-32} {6,-32} {7,-8} {8,-8}\r\n",
              importValues.Zone,
              strClass,
              member.InstanceID,
              strMember,
              importValues.InitialValue,
              importValues.FileValue,
              member.ValueAsString,
              importValues.InitialValue.Equals(importValues.FileValue) ? "" : "****",
              importValues.FileValue.Equals(member.ValueAsString.ToString()) ? "" : "!!!!"
              );

        // Unknown member types still produce a row, so the report keeps one line per matched
        // import value.
        default:
          return string.Format("INVALID MEMBER TYPE - {0,20} {1,-4} {2,-4} {3,-4} {4,-4}\r\n", member.Type, importValues.Zone, importValues.ClassId, importValues.InstanceId, importValues.MemberId);
      }
    }

    /// <summary>
    /// Lets the user pick encrypted logs, then returns at once while a background task decrypts
    /// them. Files are joined by base name and each group is saved as one CSV. For example,
    /// a_0001.enc, a_0002.enc, b_0001.enc: i=0 starts data "a1"; i=1 appends "a2"; i=2 sees "b",
    /// writes group "a" with "a1a2" and starts "b1"; since it is last, it then writes "b".
    /// </summary>
    public void DecryptLogFiles()
    {
      List<string> encryptedLogFiles = EncryptedLogFiles();

      if (encryptedLogFiles.Count() == 0)
      {
        return;
      }

      Task.Run(() =>
      {
        string data = string.Empty;
        string previousFileName = string.Empty;
        for (int i = 0; i < encryptedLogFiles.Count; i++)
        {
          // Reset per file, because DecryptData only ever sets the flag and never clears it.
          decryptionError = false;
          string filePath = encryptedLogFiles[i];

          byte[] fileData;
          try
          {
            using (FileStream readStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
              using (BufferedStream bufferedStream = new BufferedStream(readStream))
              {
                using (BinaryReader binaryReader = new BinaryReader(readStream))
                {
                  fileData = binaryReader.ReadBytes((int)readStream.Length);
                }
              }
            }
          }
          catch (Exception)
          {
            // A read failure turns into empty data with the flag set. The error message below is
            // then shown, and the file adds nothing to its group.
            fileData = new byte[0];
            decryptionError = true;
          }

          string decryptedText = DecryptData(fileData);

          if (decryptionError)
          {
            decryptedText = string.Empty;
            // Subscribes before publishing so the completion callback can release this worker.
            // WaitOne then blocks only the background task until the user dismisses the message.
            EventAggregator.GetEvent<MessageCompletionEvent>().Subscribe(ContinueDecryptLogFiles);
            string errorString = string.Format("{0} {1}", ResourceManager.GetValue("eTEXT_DECRYPT_FAILURE"), Path.GetFileName(filePath));
            MessagePayload payload = new MessagePayload(MessageState.Load, MessageType.Error, ResourceManager.GetValue("eTEXT_ERROR"), errorString, true);
            Task.Run(() =>
            {
              Invoker.Invoke(() =>
              {
                EventAggregator.GetEvent<MessageEvent>().Publish(payload);
              });
            });

            waitHandle.WaitOne();
          }

          string fileName = Path.GetFileNameWithoutExtension(filePath);
          string fileExtention = Path.GetExtension(filePath);
          string regexPattern = @"_\d{4}$";
          // Strips a trailing underscore plus four digits, five characters in all. "log_0003"
          // becomes "log", while "log_03" is kept as is.
          string fileNameWithoutExtensionAndIncrement = Regex.IsMatch(fileName, regexPattern) ? fileName.Substring(0, fileName.Length - 5) : fileName;

          // The first file and every file with the same base name extend the current group. If
          // this is the last file, the group is written and the loop ends.
          if (fileNameWithoutExtensionAndIncrement.Equals(previousFileName) || string.IsNullOrEmpty(previousFileName))
          {
            data = data + decryptedText;
            previousFileName = fileNameWithoutExtensionAndIncrement;
            if (i >= (encryptedLogFiles.Count - 1))
            {
              WriteDataLogFile(filePath, fileNameWithoutExtensionAndIncrement, data);
              break;
            }
            continue;
          }

          // A new base name closes the previous group. It is written under the previous name, and
          // this file's text starts the next group.
          if (!fileNameWithoutExtensionAndIncrement.Equals(previousFileName) && !string.IsNullOrEmpty(previousFileName))
          {
            WriteDataLogFile(filePath, previousFileName, data);
            previousFileName = fileNameWithoutExtensionAndIncrement;
            data = decryptedText;
          }

          if (i >= (encryptedLogFiles.Count - 1))
          {
            WriteDataLogFile(filePath, fileNameWithoutExtensionAndIncrement, data);
          }
        }

        return;
      });
    }

    /// <summary>
    /// Decrypts with the second key pair into a buffer the size of the input. It then trims
    /// trailing zero bytes and decodes with the platform default encoding. An exception sets the
    /// shared error flag and returns an empty string. Data that is all zeros after trimming becomes
    /// an empty string, because the loop checks length &gt;= 0.
    /// </summary>
    private string DecryptData(byte[] fileData)
    {
      AesManaged aes2 = new AesManaged();

      CryptoStream cryptostream = new CryptoStream(new MemoryStream(fileData), aes2.CreateDecryptor(key2, iv2), CryptoStreamMode.Read);
      byte[] decryptedData = new byte[fileData.Length];

      try
      {
        cryptostream.Read(decryptedData, 0, decryptedData.Length);
        cryptostream.Flush();
        cryptostream.Close();
      }
      catch (Exception)
      {
        decryptionError = true;
        return string.Empty;
      }

      // The flag may already be set by a failed read in the caller, in which case the empty result
      // is kept.
      if (!decryptionError)
      {
        int length = decryptedData.Length - 1;
        while (length >= 0 && decryptedData[length] == 0)
        {
          --length;
        }
        byte[] bytesWithoutPadding = new byte[length + 1];
        System.Array.Copy(decryptedData, bytesWithoutPadding, length + 1);

        return Encoding.Default.GetString(bytesWithoutPadding);
      }

      return string.Empty;
    }

    /// <summary>
    /// Suggests a name that does not collide in the first file's folder. If "log.csv" exists, it
    /// tries "log (1)", then "log (2)", and so on. The save dialog runs through Invoker because
    /// this is called from the background task. Cancelling writes nothing.
    /// </summary>
    private void WriteDataLogFile(string filePath, string fileName, string data)
    {
      string initialDirectory = Path.GetDirectoryName(filePath);
      string newFileName = fileName;

      //Increment file name if file exists
      int i = 1;
      while (File.Exists(Path.Combine(initialDirectory, newFileName + csvFileExtention)))
      {
        newFileName = string.Format("{0} ({1})", fileName, (i++));
      }

      string filter = GetCSVFileFilter(ResourceManager.GetValue("eTEXT_CSV_FILE"));
      string fileSaveName = null;
      Invoker.Invoke(() => { fileSaveName = Save(initialDirectory, filter, newFileName); });

      if (!string.IsNullOrEmpty(fileSaveName))
      {
        WriteFile(fileSaveName, data);
      }
    }

    /// <summary>
    /// Unsubscribing first means each subscription releases exactly one wait. Set then wakes the
    /// blocked log worker.
    /// </summary>
    private void ContinueDecryptLogFiles(MessageCompletionPayload payload)
    {
      EventAggregator.GetEvent<MessageCompletionEvent>().Unsubscribe(ContinueDecryptLogFiles);
      waitHandle.Set();
    }

    /// <summary>
    /// Encrypts a chosen CSV with the second key pair, without compression. It then asks where to
    /// save, suggesting the source name plus ".enc" in the source folder. Cancelling either dialog
    /// writes nothing, though encryption has already happened by the second one.
    /// </summary>
    public void EncryptLogFile()
    {
      string sourcefilePath = GetCsvFileLocation();

      if (string.IsNullOrEmpty(sourcefilePath))
      {
        return;
      }

      FileStream readStream = new FileStream(sourcefilePath, FileMode.Open, FileAccess.Read);
      BinaryReader binaryReader = new BinaryReader(readStream);

      byte[] fileData = binaryReader.ReadBytes((int)readStream.Length);
      readStream.Flush();
      readStream.Close();
      binaryReader.Close();

      //Use for compression and decompression, but compressed log files could comprimise the integrity of CSV file format
      MemoryStream msCompress = new MemoryStream();
      GZipStream gzipStream = new GZipStream(msCompress, CompressionMode.Compress, true);

      MemoryStream ms = new MemoryStream();
      AesManaged aes1 = new AesManaged();
      // Write mode with FlushFinalBlock yields the full PKCS7-padded ciphertext in ms before it is
      // read below.
      CryptoStream cryptoStream = new CryptoStream(ms, aes1.CreateEncryptor(key2, iv2), CryptoStreamMode.Write);

      cryptoStream.Write(fileData, 0, fileData.Length);
      cryptoStream.FlushFinalBlock();
      cryptoStream.Close();

      string initialDirectory = Path.GetDirectoryName(sourcefilePath);

      string filter = GetEncryptedLogFileFilter(ResourceManager.GetValue("eTEXT_TALVEVAN_ENCRYPTED_LOG_FILES"));
      string defaultFileName = string.Format("{0}{1}", Path.GetFileName(sourcefilePath), encryptedFileExtention);
      string resultFileName = Save(initialDirectory, filter, defaultFileName);

      if (string.IsNullOrEmpty(resultFileName))
      {
        return;
      }

      byte[] outData = ms.ToArray();
      ms.Flush();
      ms.Close();

      //write file
      using (FileStream fileWriteStream = File.Exists(resultFileName) ? new FileStream(resultFileName, FileMode.Truncate, FileAccess.Write) : new FileStream(resultFileName, FileMode.Create, FileAccess.Write))
      {
        fileWriteStream.Write(outData, 0, outData.Length);
        fileWriteStream.Flush();
        fileWriteStream.Close();
      }
    }

    /// <summary>
    /// Shows logs instead of saving them. Each .csv is displayed alone, after any pending encrypted
    /// group is shown. Encrypted files are joined by base name as in DecryptLogFiles. For example,
    /// a_0001.enc, a_0002.enc, b.csv: both .enc files accumulate into "a.enc", then b.csv first
    /// displays "a.enc" and then itself. Extensions are compared case-sensitively.
    /// </summary>
    public void ViewLogFiles()
    {
      List<string> encryptedLogFiles = DataLogFiles();

      if (encryptedLogFiles.Count == 0)
      {
        return;
      }

      Task.Run(() =>
      {
        try
        {
          // The cursor changes go through Invoker, and the finally block restores it, so an
          // exception during loading still ends the wait cursor.
          Invoker.Invoke(() =>
          {
            Mouse.OverrideCursor = Cursors.Wait;
          });
          string data = string.Empty;
          string decryptedText = string.Empty;
          string fileNameWithoutExtensionAndIncrement = string.Empty;
          string previousFileName = string.Empty;
          string resultFileName = string.Empty;
          string previousResultFileName = string.Empty;
          for (int i = 0; i < encryptedLogFiles.Count; i++)
          {
            string filePath = encryptedLogFiles[i];

            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string fileExtention = Path.GetExtension(filePath);

            if (fileExtention.Equals(csvFileExtention))
            {
              // A pending encrypted group is displayed before the CSV, so the windows open in file
              // order.
              if (!string.IsNullOrEmpty(previousResultFileName) && !string.IsNullOrEmpty(data))
              {
                DisplayDataLogFile(previousResultFileName, data);
                previousFileName = string.Empty;
                previousResultFileName = string.Empty;
              }
              fileNameWithoutExtensionAndIncrement = fileName;
              resultFileName = fileNameWithoutExtensionAndIncrement + fileExtention;

              using (FileStream readStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
              {
                using (BufferedStream bufferedStream = new BufferedStream(readStream))
                {
                  using (StreamReader streamReader = new StreamReader(bufferedStream))
                  {
                    data = streamReader.ReadToEnd();
                  }
                }
              }
              DisplayDataLogFile(resultFileName, data);
              fileNameWithoutExtensionAndIncrement = string.Empty;
              resultFileName = string.Empty;
              data = string.Empty;
            }
            else
            if (fileExtention.Equals(encryptedFileExtention))
            {
              // Reset per file, because DecryptData only ever sets the flag.
              decryptionError = false;

              byte[] fileData;
              using (FileStream readStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
              {
                using (BufferedStream bufferedStream = new BufferedStream(readStream))
                {
                  using (BinaryReader binaryReader = new BinaryReader(readStream))
                  {
                    fileData = binaryReader.ReadBytes((int)readStream.Length);
                  }
                }
              }
              decryptedText = DecryptData(fileData);

              if (decryptionError)
              {
                decryptedText = string.Empty;
                EventAggregator.GetEvent<MessageCompletionEvent>().Subscribe(ContinueDecryptLogFiles);
                string errorString = string.Format("{0} {1}", ResourceManager.GetValue("eTEXT_DECRYPT_FAILURE"), Path.GetFileName(filePath));
                MessagePayload payload = new MessagePayload(MessageState.Load, MessageType.Error, ResourceManager.GetValue("eTEXT_ERROR"), errorString, true);
                Task.Run(() =>
                {
                  Invoker.Invoke(() =>
                  {
                    EventAggregator.GetEvent<MessageEvent>().Publish(payload);
                  });
                });

                waitHandle.WaitOne();
              }

              string regexPattern = @"_\d{4}$";
              string incrementFileName = Regex.IsMatch(fileName, regexPattern) ? fileName.Substring(0, fileName.Length - 5) : fileName;

              fileNameWithoutExtensionAndIncrement = incrementFileName;
              resultFileName = fileNameWithoutExtensionAndIncrement + fileExtention;

              // Matching or first encrypted files keep accumulating. The loop only continues past
              // the flush checks while more files remain.
              if (resultFileName.Equals(previousResultFileName) || string.IsNullOrEmpty(previousResultFileName))
              {
                data = data + decryptedText;
                previousFileName = fileNameWithoutExtensionAndIncrement;
                previousResultFileName = previousFileName + fileExtention;

                if (i < (encryptedLogFiles.Count - 1))
                {
                  continue;
                }
              }
            }

            // A changed group name displays the previous group. The new group then starts with
            // this file's decrypted text, or empty text for a CSV.
            if (!resultFileName.Equals(previousResultFileName) && !string.IsNullOrEmpty(previousResultFileName))
            {
              string fileNameToDisplay = string.IsNullOrEmpty(previousFileName) ? resultFileName : previousResultFileName;
              DisplayDataLogFile(fileNameToDisplay, data);
              data = fileExtention.Equals(encryptedFileExtention) ? decryptedText : string.Empty;
            }

            // The last file flushes whatever remains, so no group is left undisplayed.
            if (i >= (encryptedLogFiles.Count - 1) && !string.IsNullOrEmpty(data))
            {
              DisplayDataLogFile(resultFileName, data);
              data = string.Empty;
            }

            // Stores this pass's names so the next file can tell whether it continues the same
            // group.
            previousFileName = fileNameWithoutExtensionAndIncrement;
            previousResultFileName = resultFileName;
          }
        }
        catch (Exception ex)
        {
          string message = string.Format("Exception encountered viewing data log file");
          Model.Model.Logger.Log(string.Format("{0} {1}", message, ex.ToString()), Model.LoggerCategory.Exception);
        }
        finally
        {
          Invoker.Invoke(() =>
          {
            Mouse.OverrideCursor = Cursors.Arrow;
          });
        }

        return;
      });
    }

    /// <summary>
    /// Turns CSV text into a DataTable and publishes it with the window title. A first field of
    /// "Date (MDY)" marks a header row, whose names are used with "/" changed to "\". Any other
    /// first line yields Column1..N and is kept as data. Fields are split on every comma with no
    /// quote handling, and the text must contain at least one line.
    /// </summary>
    private void DisplayDataLogFile(string currentFileName, string data)
    {
      DataTable logDataTable = new DataTable();
      using (StringReader reader = new StringReader(data))
      {
        string line = reader.ReadLine();
        string[] columns = Regex.Split(line, ",");
        int columncount = 1;
        string strColumn = "Column";
        foreach (string column in columns)
        {
          string colName;
          if (columns[0] == "Date (MDY)")
            colName = column.Replace("/", "\\");
          else
          {
            colName = strColumn + columncount++;
          }
          // Duplicate header names get trailing spaces until unique, because DataTable rejects
          // repeated column names.
          while (logDataTable.Columns.Contains(colName))
            colName += " ";
          logDataTable.Columns.Add(colName);
        }
        // Column1 exists only when generated names were used, meaning the first line was data and
        // not a header.
        if (logDataTable.Columns.Contains(strColumn + 1))
        {
          DataRow row = logDataTable.NewRow();
          row.ItemArray = Regex.Split(line, ",");
          logDataTable.Rows.Add(row);
        }
        while ((line = reader.ReadLine()) != null)
        {
          DataRow row = logDataTable.NewRow();
          // A row with more fields than columns makes the ItemArray assignment throw. ViewLogFiles
          // catches and logs that.
          row.ItemArray = Regex.Split(line, ",");
          logDataTable.Rows.Add(row);
        }
        logDataTable.AcceptChanges();
      }

      EventAggregator.GetEvent<DataLogWindowEvent>().Publish(new DataLogWindowPayload(currentFileName, logDataTable.DefaultView));
    }

    /// <summary>
    /// Asks for a .csv path in the Personal folder and writes the text. Cancelling writes nothing,
    /// and write errors are only logged.
    /// </summary>
    public void WriteCSVFile(string contents)
    {
      string fileSaveName = SaveFile(GetCSVFileFilter("CSV Files"));
      if (!string.IsNullOrEmpty(fileSaveName))
      {
        WriteFile(fileSaveName, contents);
      }
    }

    #endregion Public Members
  }
}
