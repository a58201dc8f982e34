/*
 * SOAP client proxy for the GWsDms service, unpacking each reply array as element 0 for the result
 * and the rest as out-parameters in declared order. WsConnectPlain and WsConnectSession hand back
 * a ticket, and every other operation but WsHelloSession takes a ticket first. WsUploadNext and
 * WsUploadFinishCRC name no file, so the ticket alone links them to the folder and file given to
 * WsUploadStart; GWsDmsClient makes these calls in that order. Downloads read by offset and count.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Telvovio.WsDms.Client.WsDmsServerInterface
{
  [WebServiceBinding(Name = "GWsDmsSoap", Namespace = "http://tempuri.org/")]
  public class GWsDms : SoapHttpClientProtocol
  {
    public GWsDms()
    {
      // GWsDmsClient replaces this default with the URL it is given.
      Url = "http://localhost:5080/GWsDms.asmx";
    }

    [SoapDocumentMethod]
    public bool WsConnectPlain(string user, string password, out string ticket, out string errorText)
    {
      object[] results = Invoke("WsConnectPlain", new object[] { user, password });
      ticket = (string)results[1];
      errorText = (string)results[2];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public string WsHelloSession(string user)
    {
      return (string)Invoke("WsHelloSession", new object[] { user })[0];
    }

    [SoapDocumentMethod]
    public bool WsConnectSession(string signature, out string ticket, out string errorText)
    {
      object[] results = Invoke("WsConnectSession", new object[] { signature });
      ticket = (string)results[1];
      errorText = (string)results[2];
      return (bool)results[0];
    }

    /// <summary>
    /// Returns nothing; the Invoke reply is not read.
    /// </summary>
    [SoapDocumentMethod]
    public void WsDisconnect(string ticket)
    {
      Invoke("WsDisconnect", new object[] { ticket });
    }

    [SoapDocumentMethod]
    public bool WsMakeDir(string ticket, string folder, out string errorText)
    {
      object[] results = Invoke("WsMakeDir", new object[] { ticket, folder });
      errorText = (string)results[1];
      return (bool)results[0];
    }

    /// <summary>
    /// size is the total byte count announced before any WsUploadNext.
    /// </summary>
    [SoapDocumentMethod]
    public bool WsUploadStart(string ticket, string folder, string file, long size, bool overwrite, out string errorText)
    {
      object[] results = Invoke("WsUploadStart", new object[] { ticket, folder, file, size, overwrite });
      errorText = (string)results[1];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsUploadNext(string ticket, byte[] data, out string errorText)
    {
      // XmlSerializer sends the byte array as Base64 text inside the SOAP message.
      object[] results = Invoke("WsUploadNext", new object[] { ticket, data });
      errorText = (string)results[1];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsUploadFinishCRC(string ticket, DateTime opStart, DateTime opEnd, out string sha1, out string errorText)
    {
      // The reply's sha1 is what GWsDmsClient compares with its own hash of the local file.
      object[] results = Invoke("WsUploadFinishCRC", new object[] { ticket, opStart, opEnd });
      sha1 = (string)results[1];
      errorText = (string)results[2];
      return (bool)results[0];
    }

    /// <summary>Count 0 learns only the size and last-write time.</summary>
    [SoapDocumentMethod]
    public bool WsDownload(string ticket, string folder, string file, long offset, int count, out byte[] data, out long size, out DateTime lastWrite, out string errorText)
    {
      // GWsDmsClient treats size as the whole file's length, whereas data holds only the bytes
      // read from offset; lastWrite becomes the local file's time.
      object[] results = Invoke("WsDownload", new object[] { ticket, folder, file, offset, count });
      data = (byte[])results[1];
      size = (long)results[2];
      lastWrite = (DateTime)results[3];
      errorText = (string)results[4];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsList(string ticket, string folder, out string[] folders, out string[] files, out string errorText)
    {
      // Folder and file names come back as two separate arrays.
      object[] results = Invoke("WsList", new object[] { ticket, folder });
      folders = (string[])results[1];
      files = (string[])results[2];
      errorText = (string)results[3];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsDeleteFile(string ticket, string folder, string file, out string errorText)
    {
      object[] results = Invoke("WsDeleteFile", new object[] { ticket, folder, file });
      errorText = (string)results[1];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsCopyFile(string ticket, string folder, string file, string destFolder, string destFile, bool overwrite, bool move, out string errorText)
    {
      // move and overwrite travel as plain flags; GWsDmsClient passes its bMove and bOverwrite
      // here.
      object[] results = Invoke("WsCopyFile", new object[] { ticket, folder, file, destFolder, destFile, overwrite, move });
      errorText = (string)results[1];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool WsFullTextSearch(string ticket, string folder, string[] words, out string[] files, out string errorText)
    {
      object[] results = Invoke("WsFullTextSearch", new object[] { ticket, folder, words });
      files = (string[])results[1];
      errorText = (string)results[2];
      return (bool)results[0];
    }
  }
}
