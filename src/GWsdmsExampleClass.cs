/*
 * Shows a WsDms session in three steps: connect with a certificate to get a ticket, upload a file
 * in chunks under that ticket, then disconnect. Connecting signs the server's hello value and
 * decrypts the server's reply into the ticket. The upload then checks that the server's SHA1 of
 * the received file matches the local one.
 */
using System;
using System.IO;
using System.Text;
using Telvovio.Security.Service;
using Telvovio.WsDms.Client.WsDmsServerInterface;
using Telvovio.WsDms.Common;

namespace Telvovio.WsDms.Client
{
  public class GWsdmsExampleClass
  {
    public static bool ConnectToWsdms(GCertificate certificate, string WsdmsUrl, string sUser, out string sTicket, out string ErrorMessage)
    {
      bool retVal = false;
      ErrorMessage = "";
      sTicket = "";

      //launch hello
      GWsDms dms = new GWsDms();
      dms.Url = WsdmsUrl;
      string receivedD2 = dms.WsHelloSession(sUser);
      // The hello string's UTF-8 bytes are what gets signed.
      byte[] D2 = Encoding.UTF8.GetBytes(receivedD2);

      //compute signature
      byte[] signature = null;
      int algorithm;
      string subject;
      new GSignature().Sign(D2, new GCertificate[] { certificate }, DateTime.Now, true, GHashAlgEnum.GHashAlgDefault, null, out signature, out algorithm, out subject);
      string receivedS1 = System.Convert.ToBase64String(signature);

      //connect user
      string receivedS2;
      string sServerError;
      if (dms.WsConnectSession(receivedS1, out receivedS2, out sServerError))
      {
        byte[] T2 = System.Convert.FromBase64String(receivedS2);

        //crypt T2
        GCrypSupport cryp = new GCrypSupport(null);
        byte[] T1 = null;

        // The algorithm and subject produced by signing are passed by reference into Decrypt.
        if (cryp.Decrypt(T2, certificate, ref T1, ref algorithm, ref subject))
        {
          // The ticket is the decrypted bytes encoded as Base64.
          sTicket = System.Convert.ToBase64String(T1);
          retVal = true;
        }
        else
        {
          ErrorMessage = sServerError;
          retVal = false;
        }
      }
      else
        ErrorMessage = sServerError;
      return retVal;
    }

    public static bool UploadFileToWsdms(string ticket, string WsdmsUrl, string localfilename, string serverfolder, string serverfilename, out string msErrorText)
    {
      msErrorText = "";

      //CountSHA1
      string SHA1 = GWsdmsCommon.FileSHA1(localfilename);

      //CountLength
      FileInfo fi = new FileInfo(localfilename);
      long fileSizeInByte = fi.Length;


      //Launch upload
      GWsDms dms = new GWsDms();
      dms.Url = WsdmsUrl;
      if (!dms.WsUploadStart(ticket, serverfolder, serverfilename, fileSizeInByte, true, out msErrorText))
      {
        return false;
      }

      DateTime opStart = DateTime.Now;
      // Upload each 2MB chunk
      int chunkSize = ((1000 * 1000) * 2);
      using (FileStream fs = new FileStream(localfilename, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        using (BinaryReader br = new BinaryReader(fs))
        {
          // Runs Length/chunkSize + 1 times: a 5,000,000-byte file sends 2,000,000, 2,000,000 and
          // 1,000,000 bytes, and a file of exactly 4,000,000 bytes ends with an empty chunk.
          for (int i = 0; i <= (fs.Length / chunkSize); i++)
          {
            // A failed chunk stops sending, but the finish call still runs and its result replaces
            // msErrorText.
            if (!dms.WsUploadNext(ticket, br.ReadBytes(chunkSize), out msErrorText))
              break;
          }
        }
      }

      //Finish upload
      DateTime opEnd = DateTime.Now;
      string serverSHA1 = "";

      if (!dms.WsUploadFinishCRC(ticket, opStart, opEnd, out serverSHA1, out msErrorText))
      {
        //failed to upload
        return false;
      }
      // The two SHA1 strings are compared ordinally and case-sensitively.
      if (SHA1 != serverSHA1)
      {
        msErrorText = "CRC check error";
        return false;
      }
      return true;
    }

    public static void DisconnectWsdms(string sTicket, string WsdmsUrl)
    {
      GWsDms dms = new GWsDms();
      dms.Url = WsdmsUrl;
      dms.WsDisconnect(sTicket);
    }
  }
}
