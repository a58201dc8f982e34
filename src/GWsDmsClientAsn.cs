/*
 * Runs the base client's transfers and remote file operations each on a new background thread.
 * Every public ...Asn method stores its arguments in shared instance fields, starts a thread and
 * returns at once. The thread procedure reads those fields back, calls the matching base method
 * and reports through the ProcessFileDelegate in a fixed order: a start message at 0, then
 * msErrorText if the base method returned false, then for some operations a repopulate message,
 * then a stop message at 100. One instance holds one operation's arguments at a time, so a second
 * call replaces the fields that a running thread reads.
 */
using System;
using System.Net;
using System.Threading;
using Telvovio.General;
namespace Telvovio.WsDms.Client
{
  public class GWsDmsClientAsn : GWsDmsClient
  {
    #region Constants
    /// <summary>
    /// Message keys sent through the delegate, with any payload appended after '|', e.g.
    /// 'C_MESSAGE|' plus the error text, or 'C_REPOPULATE_FILES|folder|file'.
    /// </summary>
    public const string C_START_DELEGATE = "C_START_DELEGATE";
    public const string C_STOP_DELEGATE = "C_STOP_DELEGATE";
    public const string C_REPOPULATE_FOLDERS = "C_REPOPULATE_FOLDERS";
    public const string C_REPOPULATE_FILES = "C_REPOPULATE_FILES";
    public const string C_MESSAGE = "C_MESSAGE";    
    #endregion Constants
    #region Private members
    /// <summary>
    /// Only the most recently started worker is referenced; nothing here joins or tracks earlier
    /// threads.
    /// </summary>
    private Thread thread;
    private string m_sLocalFolder = String.Empty;
    private string m_sLocalFile = String.Empty;
    private string m_sRemoteFolder = String.Empty;
    private string m_sRemoteFile = String.Empty;
    /// <summary>
    /// File list for UploadFilesSetAsn; its thread reads Length without a null check.
    /// </summary>
    private string[] m_oLocalFiles = null;
    /// <summary>
    /// Remote file names shared by the download, copy, move and delete set operations.
    /// </summary>
    private string[] m_oRemoteFilesSet = null;
    private bool m_bNewOnly;
    private bool m_bDecrypt;
    private string[] m_sDecryptKeys;
    /// <summary>
    /// Buffer size read only by the UploadDataAsn thread, defaulting to 2.
    /// </summary>
    private int m_buffersize = 2;    
    private bool m_bRecursive;
    private bool m_bCanOverWriteFolder;
    /// <summary>
    /// Starts true; only the long DownloadFilesSetAsn overload changes it.
    /// </summary>
    private bool m_bCanOverWrite = true;
    private bool m_bUploadSystemFiles;
    /// <summary>
    /// Chunk size for unencrypted set uploads; the short UploadFilesSetAsn overload also passes 2.
    /// </summary>
    private int m_nUploadChunkSize = 2;
    /// <summary>
    /// Progress sink of the current operation, passed to CallDelegate and to most base methods.
    /// </summary>
    private ProcessFileDelegate m_oProcDelegate;
    private bool m_bdoEncrypt;
    #endregion Private members
    #region Constructors
    public GWsDmsClientAsn(String sUrl, NetworkCredential Credentials, IWebProxy proxy) : base(sUrl, Credentials, proxy)
    {
    }
    #endregion Constructors

    #region Folders
    /// <summary>
    /// Returns as soon as the thread starts; the result is known only from the delegate's messages.
    /// </summary>
    public void DownlopadFolderAsn(string sLocalFolder, string sRemoteFolder, bool Recursive, bool CanOverWriteFolder, ProcessFileDelegate procDelegate)
    {
      m_sLocalFolder = sLocalFolder;
      m_sRemoteFolder = sRemoteFolder;
      m_bRecursive = Recursive;
      m_bCanOverWriteFolder = CanOverWriteFolder;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(DownlopadFolderAsnThreadProc));
      thread.Start();
    }

    private void DownlopadFolderAsnThreadProc()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!DownlopadFolder(m_sLocalFolder, m_sRemoteFolder, m_bRecursive, m_bCanOverWriteFolder, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }

    public void UploadFolderAsn(string sLocalFolder, string sRemoteFolder, bool Recursive, bool CanOverWriteFolder, bool UploadSystemFiles, ProcessFileDelegate procDelegate)
    {
      m_sLocalFolder = sLocalFolder;
      m_sRemoteFolder = sRemoteFolder;
      m_bRecursive = Recursive;
      m_bCanOverWriteFolder = CanOverWriteFolder;
      m_bUploadSystemFiles = UploadSystemFiles;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(UploadFolderAsnThreadProc));
      thread.Start();
    }

    private void UploadFolderAsnThreadProc()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!UploadFolder(m_sLocalFolder, m_sRemoteFolder, m_bRecursive, m_bCanOverWriteFolder, m_bUploadSystemFiles, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      // Sent whether or not the upload succeeded, naming the remote target folder.
      CallDelegate(m_oProcDelegate, C_REPOPULATE_FOLDERS + "|" + m_sRemoteFolder, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }
    #endregion Folders

    #region Vicesouborovy prenos souboru
    public void UploadFilesSetAsn(string sRemoteFolder, string[] localFiles, bool doEncrypt, ProcessFileDelegate procDelegate)
    {
      UploadFilesSetAsn(sRemoteFolder, localFiles, doEncrypt, 2 ,procDelegate);
    }

    public void UploadFilesSetAsn(string sRemoteFolder, string[] localFiles, bool doEncrypt, int UploadChunkSize, ProcessFileDelegate procDelegate)
    {
      m_sRemoteFolder = sRemoteFolder;
      m_oLocalFiles = localFiles;
      m_oProcDelegate = procDelegate;
      m_bdoEncrypt = doEncrypt;
      m_nUploadChunkSize = UploadChunkSize;
      thread = new Thread(new ThreadStart(UploadFilesSetAsnThreadProc));
      thread.Start();
    }

    private void UploadFilesSetAsnThreadProc()
    {
      bool bret = true;
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      int nCount = 0;
      int nMaxcount = m_oLocalFiles.Length;
      System.IO.FileInfo fiSingle = null;
      // An empty array skips the loop; bret stays true, so only the repopulate and stop messages
      // follow.
      if (m_oLocalFiles.Length > 0)
      {
        foreach (string sLocalfile in m_oLocalFiles)
        {
          // A progress message goes out before each file. If the delegate returns false, the loop
          // stops without setting bret to false, so no error message is sent.
          if (CallDelegate(m_oProcDelegate, "Uložení souboru na server : " + sLocalfile, Onepercent(nMaxcount, nCount)) == false)
            break;
          // The counter rises after the message, so four files report Onepercent(4, 0) through
          // Onepercent(4, 3).
          nCount++;
          fiSingle = new System.IO.FileInfo(sLocalfile);

          if (m_bdoEncrypt)
          {
            string skey = "";
            // Only the file name, not its local path, is used as the remote name inside the target
            // folder.
            bret = UploadFileEncrypt(sLocalfile, m_sRemoteFolder, fiSingle.Name, true, out skey);
            // The key is sent as 'folder|name' before the result is checked, so it goes out even
            // when the encrypted upload returned false.
            CallDelegateSendKey(m_oProcDelegate, m_sRemoteFolder + "|" + fiSingle.Name, skey);
          }
          else
            bret = UploadFile(sLocalfile, m_sRemoteFolder, fiSingle.Name, true, m_nUploadChunkSize);

          // The first failed file stops the remaining ones, and its error is reported after the
          // loop.
          if (!bret) break;
        }
      }
      if (!bret)
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      CallDelegate(m_oProcDelegate, C_REPOPULATE_FOLDERS + "|" + m_sRemoteFolder, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }
    #endregion Vicesouborovy prenos souboru

    #region Jednosouborovy prenos souboru
    public void UploadDataAsn(string sLocalfile, string sRemotePath, string sRemotefile, int buffersize, ProcessFileDelegate procDelegate)
    {
      m_sRemoteFolder = sRemotePath;
      m_sRemoteFile = sRemotefile;
      m_sLocalFile = sLocalfile;
      m_buffersize = buffersize;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(UploadDataAsnThreadProc));
      thread.Start();
    }

    private void UploadDataAsnThreadProc()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!UploadData(m_sLocalFile, m_sRemoteFolder, m_sRemoteFile, m_buffersize, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      // Names both the remote folder and the uploaded file, unlike the set uploads, which name
      // only the folder.
      CallDelegate(m_oProcDelegate, C_REPOPULATE_FILES + "|" + m_sRemoteFolder + "|" + m_sRemoteFile, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }

    public void DownloadDataAsn(string sLocalfile, string sRemotePath, string sRemotefile, ProcessFileDelegate procDelegate)
    {
      m_sRemoteFolder = sRemotePath;
      m_sRemoteFile = sRemotefile;
      m_sLocalFile = sLocalfile;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(DownloadDataAsnThread));
      thread.Start();
    }

    private void DownloadDataAsnThread()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!DownloadData(m_sLocalFile, m_sRemoteFolder, m_sRemoteFile, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }
    #endregion Jednosouborovy prenos souboru

    #region Vicesouborovy prenos souboru
    public void DownloadFilesSetAsn(string sLocalFolder, string sRemoteFolder, string[] RemoteFiles, ProcessFileDelegate procDelegate)
    {
      // Defaults: overwrite allowed, new-only off, no decryption and no keys.
      DownloadFilesSetAsn(sLocalFolder, sRemoteFolder, RemoteFiles, true, false, false, null, procDelegate);
    }

    public void DownloadFilesSetAsn(string sLocalFolder, string sRemoteFolder, string[] RemoteFiles, bool CanOverWrite, bool NewOnly, bool doDecrypt, string[] DecryptKeys, ProcessFileDelegate procDelegate)
    {
      m_sLocalFolder = sLocalFolder;
      m_sRemoteFolder = sRemoteFolder;
      m_oRemoteFilesSet = RemoteFiles;
      m_bDecrypt = doDecrypt;
      m_sDecryptKeys = DecryptKeys;
      m_bCanOverWrite = CanOverWrite;
      m_bNewOnly = NewOnly;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(DownloadFilesSetAsnThread));
      thread.Start();
    }
    private void DownloadFilesSetAsnThread()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!DownloadFilesSet(m_sLocalFolder, m_sRemoteFolder, m_oRemoteFilesSet, m_bCanOverWrite, m_bNewOnly, m_bDecrypt, m_sDecryptKeys, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }

    public void CopyFilesSetAsn(string sRemoteFolderSource, string sRemoteFolderDest, string[] Files, ProcessFileDelegate procDelegate)
    {
      // For copy and move, m_sLocalFolder holds the remote source folder rather than a local path.
      m_sLocalFolder = sRemoteFolderSource;
      m_sRemoteFolder = sRemoteFolderDest;
      m_oRemoteFilesSet = Files;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(CopyFilesSetAsnThread));
      thread.Start();
    }
    private void CopyFilesSetAsnThread()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      // Copy and move call the same CopyFilesSet and differ only in the sixth argument: false
      // here, true in MoveFilesSetThread.
      if (!CopyFilesSet(m_sLocalFolder, m_oRemoteFilesSet, m_sRemoteFolder, null, true, false, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }


    public void MoveFilesSetAsn(string sRemoteFolderSource, string sRemoteFolderDest, string[] Files, ProcessFileDelegate procDelegate)
    {
      m_sLocalFolder = sRemoteFolderSource;
      m_sRemoteFolder = sRemoteFolderDest;
      m_oRemoteFilesSet = Files;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(MoveFilesSetThread));
      thread.Start();
    }

    private void MoveFilesSetThread()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!CopyFilesSet(m_sLocalFolder, m_oRemoteFilesSet, m_sRemoteFolder, null, true, true, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      // A move repopulates the source folder, which the files have left, not the destination.
      CallDelegate(m_oProcDelegate, C_REPOPULATE_FILES + "|" + m_sLocalFolder, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }

    public void DeleteFilesSetAsn(string sRemoteFolder, string[] Files, ProcessFileDelegate procDelegate)
    {
      m_sRemoteFolder = sRemoteFolder;
      m_oRemoteFilesSet = Files;
      m_oProcDelegate = procDelegate;
      thread = new Thread(new ThreadStart(DeleteFilesSetThread));
      thread.Start();
    }

    private void DeleteFilesSetThread()
    {
      CallDelegate(m_oProcDelegate, C_START_DELEGATE, 0);
      if (!DeleteFilesSet(m_sRemoteFolder, m_oRemoteFilesSet, m_oProcDelegate))
        CallDelegate(m_oProcDelegate, C_MESSAGE + "|" + msErrorText, 100);
      // The delete sends a repopulate message naming the folder alone, with no file names.
      CallDelegate(m_oProcDelegate, C_REPOPULATE_FILES + "|" + m_sRemoteFolder, 100);
      CallDelegate(m_oProcDelegate, C_STOP_DELEGATE, 100);
    }
    #endregion Vicesouborovy prenos souboru
  }
}
