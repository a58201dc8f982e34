/*
 * Wraps single WsDms operations as static calls. Each call opens a new plain connection from
 * server, user and password, then runs one upload, download, delete or full-text search. Upload,
 * download and delete return 0 on success and -1 on failure, and they let connection errors escape
 * as exceptions. Search catches every error and returns a '+'-prefixed string instead.
 */
using System;
namespace Telvovio.WsDms.Client
{
  public class GWin32Support
  {
    /// <summary>
    /// Throws with the server's error text when ConnectPlain returns false, so callers only ever
    /// receive a logged-in client.
    /// </summary>
    static private GWsDmsClient CreateConnection(string Server, string User, string Password)
    {
      string sErrorText = "";
      GWsDmsClient oWsDmsClient = new GWsDmsClient(Server, null, null);
      if (!oWsDmsClient.ConnectPlain(User, Password, out sErrorText))
        throw new Exception("Connection error : " + sErrorText);
      return oWsDmsClient;
    }

    static public int Upload(string Server, string Path, string file, string User, string Password, int overwrite, string LocalFileName)
    {
      int ret = -1;
      GWsDmsClient oWsDmsClient = CreateConnection(Server, User, Password);
      // Upload, download and delete all call MakeDirectory on the path before the real operation
      // and do not check its result; only the following call decides the return code.
      oWsDmsClient.MakeDirectory(Path);
      // Only an overwrite value of exactly 1 permits overwriting; 0, 2 or -1 all pass false.
      if (oWsDmsClient.UploadFile(LocalFileName, Path, file, overwrite == 1))
        ret = 0;
      return ret;
    }

    static public int Download(string Server, string Path, string file, string User, string Password, string LocalFileName)
    {
      int ret = -1;
      GWsDmsClient oWsDmsClient = CreateConnection(Server, User, Password);
      oWsDmsClient.MakeDirectory(Path);
      if (oWsDmsClient.DownloadFile(LocalFileName, Path, file, true))
        ret = 0;
      return ret;
    }

    static public int Delete(string Server, string User, string Password, string Path, string file)
    {
      int ret = -1;
      GWsDmsClient oWsDmsClient = CreateConnection(Server, User, Password);
      oWsDmsClient.MakeDirectory(Path);
      if (oWsDmsClient.DeleteFile(Path, file))
        ret = 0;
      return ret;
    }

    static public string Search(string Server, string User, string Password, string Path, string StrWords)
    {
      string sRes = "";
      try
      {
        GWsDmsClient oWsDmsClient = CreateConnection(Server, User, Password);
        // Words arrive pipe-separated, e.g. 'tax|2020' becomes the list [tax, 2020]; an empty
        // StrWords gives a list with one empty word.
        string[] sWords = StrWords.Split('|');
        System.Data.DataTable oDataList = oWsDmsClient.FullTextSearch(Path, sWords);
        if (oDataList != null && oDataList.Rows.Count > 0)
          foreach (System.Data.DataRow oRow in oDataList.Rows)
          {
            string sFile = "";
            try
            {
              // Rows that are not strings throw here and are skipped through the empty value.
              sFile = (string)oRow["file"]; //cesta + soubor
            }
            catch
            {
              sFile = "";
            }
            if (sFile.Length > 0)
            {
              // Found paths are joined with '|', e.g. rows 'a' and 'b' give 'a|b' and the final
              // result '+a|b'.
              if (sRes.Length > 0) sRes = sRes + "|";
              sRes = sRes + sFile;
            }
          }
      }
      catch (Exception ex)
      {
        // Any failure, including a connection error, yields '+-' followed by the message, because
        // the '+' is prepended below. Callers must therefore look at the second character to tell
        // errors from results.
        sRes = "-" + ex.Message;
      }
      return "+" + sRes;
    }
  }
}
