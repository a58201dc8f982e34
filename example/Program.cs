// Saves a user, then uploads, searches, downloads and deletes a file, against the started server.
using System;
using System.IO;
using Telvovio.WsDms.Client;
using Telvovio.WsDms.Client.WsAdmin;

class Program
{
  static void Main()
  {
    // The URL is the same GWsAdmin.asmx endpoint that the GWsAdmin proxy uses by default.
    GWsUserAdmin oAdmin = new GWsUserAdmin("http://localhost:5080/GWsAdmin.asmx", "admin", "admin", null, null);
    Console.WriteLine("Save user : " + oAdmin.WS_SaveUserDef(new GUserDef { Name = "example", Password = "secret" }));
    // GetTempFileName creates an empty file; the same path serves as the upload source and later
    // as the download target.
    string sUrl = "http://localhost:5080/GWsDms.asmx", sFile = Path.GetTempFileName();
    File.WriteAllText(sFile, "Hello from the example");
    Console.WriteLine("Upload : " + GWin32Support.Upload(sUrl, "example", "hello.txt", "example", "secret", 1, sFile));
    Console.WriteLine("Search : " + GWin32Support.Search(sUrl, "example", "secret", "", "hello|example"));
    Console.WriteLine("Download : " + GWin32Support.Download(sUrl, "example", "hello.txt", "example", "secret", sFile));
    // Reads the path again after Download, so what it prints is the file as that call left it.
    Console.WriteLine("Downloaded : " + File.ReadAllText(sFile));
    Console.WriteLine("Delete : " + GWin32Support.Delete(sUrl, "example", "secret", "example", "hello.txt"));
  }
}
