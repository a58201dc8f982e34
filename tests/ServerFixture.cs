/*
 * Starts the WsDms server process once for the "server" collection, waits until its admin service
 * answers, and saves user1 so that every test class in the collection can log in. Dispose stops
 * the process and deletes Root, together with all data and every local test folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Telvovio.WsDms.Client;
using Telvovio.WsDms.Client.WsAdmin;
using Xunit;

namespace Telvovio.WsDms.Tests
{
  /// <summary>
  /// The stand-in server, off its default address, on a new data folder, with one saved user.
  /// </summary>
  public class ServerFixture : IDisposable
  {
    public const string Url = "http://localhost:5081/GWsDms.asmx", AdminUrl = "http://localhost:5081/GWsAdmin.asmx";
    public const string User = "user1", Password = "pass1";
    public static readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly Process moServer;

    public ServerFixture()
    {
      // tests/bin/<configuration>/net48 beside stubs/WsDmsServer/bin/<configuration>/net10.0
      DirectoryInfo oConfig = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent;
      // Data goes to Root/data, which Stored maps paths into, and certificates are read from Root
      // itself.
      ProcessStartInfo oStart = new ProcessStartInfo("dotnet", "WsDmsServer.dll --Urls http://127.0.0.1:5081 --AdminPassword secret --DataFolder " + Stored("") + " --CertificateFolder " + Root);
      oStart.WorkingDirectory = Path.Combine(oConfig.Parent.Parent.Parent.FullName, "stubs/WsDmsServer/bin", oConfig.Name, "net10.0");
      oStart.UseShellExecute = false;
      moServer = Process.Start(oStart);
      // Pings up to 121 times, 500 ms apart; once i reaches 120 the filter no longer catches, and
      // the last error ends the fixture.
      for (int i = 0; ; i++)
        try
        {
          new GWsAdmin { Url = AdminUrl }.Ping();
          break;
        }
        catch when (i < 120)
        {
          Thread.Sleep(500);
        }
      Admin().WS_SaveUserDef(new GUserDef { Name = User, Password = Password });
    }

    public static GWsUserAdmin Admin()
    {
      // Uses the admin password that was passed to the server at start.
      return new GWsUserAdmin(AdminUrl, "admin", "secret", null, null);
    }

    public static string Stored(string sPath)
    {
      return Path.Combine(Root, "data", sPath);
    }

    public void Dispose()
    {
      moServer.Kill();
      Directory.Delete(Root, true);
    }
  }

  [CollectionDefinition("server")]
  public class ServerCollection : ICollectionFixture<ServerFixture>
  {
  }
}
