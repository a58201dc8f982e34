/*
 * Checks a certificate session of GWsdmsExampleClass. The user's public certificate is written
 * into Root, which the fixture passes to the server as its certificate folder. A connect with a
 * different certificate must then fail, while the matching one yields a ticket that can upload
 * until it is disconnected.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Telvovio.Security.Service;
using Telvovio.WsDms.Client;
using Telvovio.WsDms.Common;
using Xunit;
using static Telvovio.WsDms.Tests.ServerFixture;

namespace Telvovio.WsDms.Tests
{
  [Collection("server")]
  public class ExampleClassTests
  {
    private static GCertificate Certificate(string sName)
    {
      // Loads the named .pfx file from the test output folder with the password "test".
      return new GCertificate(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sName + ".pfx"), "test", X509KeyStorageFlags.Exportable));
    }

    [Fact]
    public void CertificateSessionUploadsUntilDisconnected()
    {
      GCertificate oCert = Certificate("user");
      File.WriteAllBytes(Path.Combine(Root, "certuser.cer"), oCert.Certificate.Export(X509ContentType.Cert));
      string sTicket, sError;
      Assert.False(GWsdmsExampleClass.ConnectToWsdms(Certificate("other"), Url, "certuser", out sTicket, out sError));
      Assert.True(GWsdmsExampleClass.ConnectToWsdms(oCert, Url, "certuser", out sTicket, out sError));
      Assert.NotEmpty(sTicket);

      string sFile = Path.GetTempFileName();
      byte[] data = new byte[4500000];
      new Random(2).NextBytes(data);
      File.WriteAllBytes(sFile, data);
      Assert.True(GWsdmsExampleClass.UploadFileToWsdms(sTicket, Url, sFile, "cert", "big.bin", out sError), sError);
      // Compares SHA1 hashes of the 4,500,000 local bytes and of the stored file rather than the
      // content itself.
      Assert.Equal(GWsdmsCommon.FileSHA1(sFile), GWsdmsCommon.FileSHA1(Stored("cert/big.bin")));

      GWsdmsExampleClass.DisconnectWsdms(sTicket, Url);
      Assert.False(GWsdmsExampleClass.UploadFileToWsdms(sTicket, Url, sFile, "cert", "big.bin", out sError));
    }
  }
}
