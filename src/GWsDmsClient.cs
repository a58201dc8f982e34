/*
 * Wraps the GWsDms SOAP proxy as a session: ConnectPlain stores the ticket that every later proxy
 * call sends, and before that the ticket is empty. Every proxy call runs inside Call, which turns
 * any exception, file and crypto errors included, into false with the message in msErrorText, the
 * same field the replies' error text goes to. Uploads send WsUploadStart, one WsUploadNext per
 * chunk, then WsUploadFinishCRC, whose SHA-1 must match the local file's. Downloads ask with count
 * 0 for the size and time, then fetch by offset. Folder and set methods loop over these steps,
 * reporting to an optional delegate that can cancel.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Telvovio.General;
using Telvovio.WsDms.Client.WsDmsServerInterface;
using Telvovio.WsDms.Common;

namespace Telvovio.WsDms.Client
{
  /// <summary>
  /// A plain-login session on the GWsDms service. Every call that fails returns false (null for a
  /// table) and leaves the reason in msErrorText; the proxy's exceptions are caught, since the Asn
  /// calls run on their own threads.
  /// </summary>
  public class GWsDmsClient
  {
    /// <summary>
    /// Hands an encryption key to the caller as "C_SEND_KEY|folder|name|key".
    /// </summary>
    public const string C_SEND_KEY = "C_SEND_KEY";
    /// <summary>
    /// Decimal million: chunk size 2 means 2,000,000 bytes, and downloads always ask for 2 *
    /// C_MEGA.
    /// </summary>
    private const int C_MEGA = 1000 * 1000;

    /// <summary>
    /// Every proxy call overwrites this with the reply's error text even on success, so it gives
    /// the reason only right after a false return.
    /// </summary>
    protected string msErrorText = "";
    private GWsDms moWsDms;
    /// <summary>
    /// Empty until ConnectPlain, which writes in the reply's ticket even for a failed login.
    /// </summary>
    private string msTicket = "";

    public GWsDmsClient(string sUrl, NetworkCredential Credentials, IWebProxy proxy)
    {
      moWsDms = new GWsDms();
      moWsDms.Url = sUrl;
      if (Credentials != null)
        moWsDms.Credentials = Credentials;
      if (proxy != null)
        moWsDms.Proxy = proxy;
    }

    #region Helpers
    /// <summary>
    /// An inner Call nested in an outer one catches first, and its false passes outward.
    /// </summary>
    private bool Call(Func<bool> call)
    {
      try
      {
        return call();
      }
      catch (Exception ex)
      {
        msErrorText = ex.Message;
        return false;
      }
    }

    private bool Fail(string sErrorText)
    {
      msErrorText = sErrorText;
      return false;
    }

    /// <summary>
    /// AES with a key given as Base64 text; the IV stands ahead of the encrypted content.
    /// </summary>
    private static void Crypt(string sSource, string sTarget, string sKey, bool bEncrypt)
    {
      // Default Aes settings (CBC, PKCS7 padding) with a random IV. Example: a 10-byte file
      // encrypts to 16 IV bytes plus one 16-byte block, 32 bytes.
      using (Aes aes = Aes.Create())
      using (FileStream fin = File.OpenRead(sSource), fout = File.Create(sTarget))
      {
        aes.Key = Convert.FromBase64String(sKey);
        if (bEncrypt)
          fout.Write(aes.IV, 0, aes.IV.Length);
        else
        {
          byte[] iv = new byte[aes.IV.Length];
          fin.Read(iv, 0, iv.Length);
          aes.IV = iv;
        }
        // Disposing the CryptoStream writes the final padded block, so it must close before fout
        // does.
        using (CryptoStream cs = new CryptoStream(fout, bEncrypt ? aes.CreateEncryptor() : aes.CreateDecryptor(), CryptoStreamMode.Write))
          fin.CopyTo(cs);
      }
    }

    protected bool CallDelegate(ProcessFileDelegate procDelegate, string sText, int nPercent)
    {
      return procDelegate == null || procDelegate(sText, nPercent);
    }

    protected bool CallDelegateSendKey(ProcessFileDelegate procDelegate, string sFile, string sKey)
    {
      return CallDelegate(procDelegate, C_SEND_KEY + "|" + sFile + "|" + sKey, 100);
    }

    /// <summary>
    /// Computed in long before the cast; nMax of 0 or less gives 100, which avoids division by
    /// zero. Example: 2,000,000 of 5,000,000 gives 40.
    /// </summary>
    protected int Onepercent(long nMax, long nCount)
    {
      return nMax <= 0 ? 100 : (int)(nCount * 100 / nMax);
    }

    /// <summary>
    /// False with "Cancelled" when the delegate asks to stop.
    /// </summary>
    private bool Report(ProcessFileDelegate procDelegate, string sText, long nMax, long nCount)
    {
      return CallDelegate(procDelegate, sText, Onepercent(nMax, nCount)) || Fail("Cancelled");
    }
    #endregion Helpers

    #region Single calls
    public bool ConnectPlain(string sUser, string sPassword, out string sErrorText)
    {
      // On an exception, the message reaches sErrorText through msErrorText.
      bool ret = Call(() => moWsDms.WsConnectPlain(sUser, sPassword, out msTicket, out msErrorText));
      sErrorText = msErrorText;
      return ret;
    }

    /// <summary>
    /// False when the folder exists already.
    /// </summary>
    public bool MakeDirectory(string sFolder)
    {
      return Call(() => moWsDms.WsMakeDir(msTicket, sFolder, out msErrorText));
    }

    public bool DeleteFile(string sFolder, string sFile)
    {
      return Call(() => moWsDms.WsDeleteFile(msTicket, sFolder, sFile, out msErrorText));
    }

    /// <summary>
    /// A table with one column, file, holding each returned path as a row.
    /// </summary>
    public DataTable FullTextSearch(string sFolder, string[] Words)
    {
      string[] files = null;
      if (!Call(() => moWsDms.WsFullTextSearch(msTicket, sFolder, Words, out files, out msErrorText)))
        return null;
      DataTable oTable = new DataTable();
      oTable.Columns.Add("file");
      foreach (string sFile in files)
        oTable.Rows.Add(sFile);
      return oTable;
    }
    #endregion Single calls

    #region Single file transfer
    public bool UploadFile(string sLocalFile, string sFolder, string sFile, bool bOverwrite)
    {
      return UploadFile(sLocalFile, sFolder, sFile, bOverwrite, 2);
    }

    /// <summary>
    /// The chunk size is in millions of bytes.
    /// </summary>
    public bool UploadFile(string sLocalFile, string sFolder, string sFile, bool bOverwrite, int nChunkSize)
    {
      return Upload(sLocalFile, sFolder, sFile, bOverwrite, nChunkSize, null);
    }

    public bool UploadData(string sLocalFile, string sFolder, string sFile, int nBufferSize, ProcessFileDelegate procDelegate)
    {
      return Upload(sLocalFile, sFolder, sFile, true, nBufferSize, procDelegate);
    }

    /// <summary>
    /// Uploads the content encrypted with a new random key, handed back as the text that
    /// DownloadFilesSet takes to decrypt.
    /// </summary>
    public bool UploadFileEncrypt(string sLocalFile, string sFolder, string sFile, bool bOverwrite, out string sKey)
    {
      // sKey is set before uploading, so it comes back even when the upload fails; the SHA-1 check
      // in Upload covers the encrypted bytes.
      string sTemp = Path.GetTempFileName(), key;
      using (Aes aes = Aes.Create())
        sKey = key = Convert.ToBase64String(aes.Key);
      bool ret = Call(() =>
      {
        Crypt(sLocalFile, sTemp, key, true);
        return UploadFile(sTemp, sFolder, sFile, bOverwrite);
      });
      // Call has caught any error by now, so the encrypted copy is always removed.
      File.Delete(sTemp);
      return ret;
    }

    private bool Upload(string sLocalFile, string sFolder, string sFile, bool bOverwrite, int nChunkSize, ProcessFileDelegate procDelegate)
    {
      return Call(() =>
      {
        string sSHA1 = GWsdmsCommon.FileSHA1(sLocalFile);
        using (FileStream fs = File.OpenRead(sLocalFile))
        {
          if (!moWsDms.WsUploadStart(msTicket, sFolder, sFile, fs.Length, bOverwrite, out msErrorText))
            return false;
          BinaryReader br = new BinaryReader(fs);
          byte[] data;
          // An empty ReadBytes result means end of file. Example: 5,000,000 bytes with chunk size
          // 2 go as 2,000,000, 2,000,000 and 1,000,000, reporting 40, 80 and 100; a chunk size of
          // 0 sends no chunk.
          while ((data = br.ReadBytes(nChunkSize * C_MEGA)).Length > 0)
          {
            if (!moWsDms.WsUploadNext(msTicket, data, out msErrorText))
              return false;
            // A cancel returns before WsUploadFinishCRC, leaving the started upload unfinished.
            if (!Report(procDelegate, sFile, fs.Length, fs.Position))
              return false;
          }
        }
        string sServerSHA1;
        if (!moWsDms.WsUploadFinishCRC(msTicket, DateTime.Now, DateTime.Now, out sServerSHA1, out msErrorText))
          return false;
        // Exact string comparison: the server must return the uppercase, dashless hex that
        // GWsdmsCommon.FileSHA1 gives.
        if (sSHA1 != sServerSHA1)
          return Fail("CRC check error");
        return true;
      });
    }

    /// <summary>
    /// False when the local file exists and bOverwrite is false.
    /// </summary>
    public bool DownloadFile(string sLocalFile, string sFolder, string sFile, bool bOverwrite)
    {
      if (!bOverwrite && File.Exists(sLocalFile))
        return Fail("File exists : " + sLocalFile);
      return DownloadData(sLocalFile, sFolder, sFile, null);
    }

    /// <summary>
    /// Downloads in chunks and gives the local file the server's last-write time.
    /// </summary>
    public bool DownloadData(string sLocalFile, string sFolder, string sFile, ProcessFileDelegate procDelegate)
    {
      return Call(() =>
      {
        byte[] data;
        long nSize;
        DateTime dtWrite;
        if (!moWsDms.WsDownload(msTicket, sFolder, sFile, 0, 0, out data, out nSize, out dtWrite, out msErrorText))
          return false;
        // File.Create empties an existing file. A failure mid-loop leaves the part already
        // written, and a zero-length remote file gives an empty local one.
        using (FileStream fs = File.Create(sLocalFile))
          while (fs.Position < nSize)
          {
            // The offset is the local length so far; every reply refreshes nSize and dtWrite.
            if (!moWsDms.WsDownload(msTicket, sFolder, sFile, fs.Position, 2 * C_MEGA, out data, out nSize, out dtWrite, out msErrorText))
              return false;
            fs.Write(data, 0, data.Length);
            if (!Report(procDelegate, sFile, nSize, fs.Position))
              return false;
          }
        // Uses the last reply's time, which is what DownloadFilesSet's NewOnly test compares
        // against.
        File.SetLastWriteTime(sLocalFile, dtWrite);
        return true;
      });
    }
    #endregion Single file transfer

    #region Folders and sets
    /// <summary>
    /// An existing local folder fails unless CanOverWriteFolder.
    /// </summary>
    public bool DownlopadFolder(string sLocalFolder, string sRemoteFolder, bool Recursive, bool CanOverWriteFolder, ProcessFileDelegate procDelegate)
    {
      // Progress comes once per file before it starts, so 4 files report 0, 25, 50 and 75; the
      // files themselves download without the delegate.
      return Call(() =>
      {
        if (Directory.Exists(sLocalFolder) && !CanOverWriteFolder)
          return Fail("Folder exists : " + sLocalFolder);
        string[] folders, files;
        if (!moWsDms.WsList(msTicket, sRemoteFolder, out folders, out files, out msErrorText))
          return false;
        Directory.CreateDirectory(sLocalFolder);
        for (int i = 0; i < files.Length; i++)
          if (!Report(procDelegate, files[i], files.Length, i) ||
              !DownloadData(Path.Combine(sLocalFolder, files[i]), sRemoteFolder, files[i], null))
            return false;
        if (Recursive)
          foreach (string sFolder in folders)
            if (!DownlopadFolder(Path.Combine(sLocalFolder, sFolder), sRemoteFolder + "/" + sFolder, true, CanOverWriteFolder, procDelegate))
              return false;
        return true;
      });
    }

    /// <summary>
    /// An existing remote folder fails unless CanOverWriteFolder; hidden and system files are left
    /// out unless UploadSystemFiles.
    /// </summary>
    public bool UploadFolder(string sLocalFolder, string sRemoteFolder, bool Recursive, bool CanOverWriteFolder, bool UploadSystemFiles, ProcessFileDelegate procDelegate)
    {
      return Call(() =>
      {
        // With CanOverWriteFolder, any MakeDirectory failure is ignored, not only an existing
        // folder.
        if (!MakeDirectory(sRemoteFolder) && !CanOverWriteFolder)
          return false;
        DirectoryInfo oDir = new DirectoryInfo(sLocalFolder);
        FileInfo[] files = oDir.GetFiles();
        for (int i = 0; i < files.Length; i++)
        {
          // Skipped files still count in files.Length for the percentages.
          if (!UploadSystemFiles && (files[i].Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
            continue;
          if (!Report(procDelegate, files[i].FullName, files.Length, i) ||
              !UploadFile(files[i].FullName, sRemoteFolder, files[i].Name, CanOverWriteFolder))
            return false;
        }
        if (Recursive)
          foreach (DirectoryInfo oSub in oDir.GetDirectories())
            if (!UploadFolder(oSub.FullName, sRemoteFolder + "/" + oSub.Name, true, CanOverWriteFolder, UploadSystemFiles, procDelegate))
              return false;
        return true;
      });
    }

    /// <summary>
    /// NewOnly skips a file whose local copy is not older than the server's; doDecrypt uses
    /// DecryptKeys[i] for Files[i]. The first failure stops the rest.
    /// </summary>
    public bool DownloadFilesSet(string sLocalFolder, string sRemoteFolder, string[] Files, bool CanOverWrite, bool NewOnly, bool doDecrypt, string[] DecryptKeys, ProcessFileDelegate procDelegate)
    {
      return Call(() =>
      {
        for (int i = 0; i < Files.Length; i++)
        {
          if (!Report(procDelegate, Files[i], Files.Length, i))
            return false;
          string sLocalFile = Path.Combine(sLocalFolder, Files[i]);
          if (NewOnly && File.Exists(sLocalFile))
          {
            byte[] data;
            long nSize;
            DateTime dtWrite;
            // A local file is skipped unless the server's time is at least a second later, so a
            // newer local copy is skipped too. Example: server 10:00:00.7 against local 10:00:00
            // is 0.7 s, so it is skipped.
            if (!moWsDms.WsDownload(msTicket, sRemoteFolder, Files[i], 0, 0, out data, out nSize, out dtWrite, out msErrorText))
              return false;
            // Local file times may keep less than the server's precision.
            if ((dtWrite - File.GetLastWriteTime(sLocalFile)).TotalSeconds < 1)
              continue;
          }
          if (!CanOverWrite && File.Exists(sLocalFile))
            return Fail("File exists : " + sLocalFile);
          string sTarget = doDecrypt ? Path.GetTempFileName() : sLocalFile;
          if (!DownloadData(sTarget, sRemoteFolder, Files[i], null))
            return false;
          if (doDecrypt)
          {
            // Crypt creates sLocalFile anew, so it carries the decryption time, not the server's,
            // and a later NewOnly run compares against that.
            Crypt(sTarget, sLocalFile, DecryptKeys[i], false);
            File.Delete(sTarget);
          }
        }
        return true;
      });
    }

    /// <summary>
    /// DestNames null keeps the names; bMove removes the sources.
    /// </summary>
    public bool CopyFilesSet(string sSourceFolder, string[] Files, string sDestFolder, string[] DestNames, bool bOverwrite, bool bMove, ProcessFileDelegate procDelegate)
    {
      return Call(() =>
      {
        // Files and DestNames pair by index; files handled before a failure stay copied or moved.
        for (int i = 0; i < Files.Length; i++)
          if (!Report(procDelegate, Files[i], Files.Length, i) ||
              !moWsDms.WsCopyFile(msTicket, sSourceFolder, Files[i], sDestFolder, DestNames == null ? Files[i] : DestNames[i], bOverwrite, bMove, out msErrorText))
            return false;
        return true;
      });
    }

    public bool DeleteFilesSet(string sFolder, string[] Files, ProcessFileDelegate procDelegate)
    {
      // Deletions made before a failure or a cancel stay done.
      for (int i = 0; i < Files.Length; i++)
        if (!Report(procDelegate, Files[i], Files.Length, i) || !DeleteFile(sFolder, Files[i]))
          return false;
      return true;
    }
    #endregion Folders and sets
  }
}
