/*
 * Tests GWin32Support and GWsUserAdmin against the shared server. The Win32 calls return 0 on
 * success and -1 on a refused operation, and they throw an Exception on a failed login. Search
 * instead reports errors inside its result string.
 */
using System;
using System.IO;
using Telvovio.WsDms.Client;
using Telvovio.WsDms.Client.WsAdmin;
using Xunit;
using static Telvovio.WsDms.Tests.ServerFixture;

namespace Telvovio.WsDms.Tests
{
  [Collection("server")]
  public class Win32AndAdminTests
  {
    /// <summary>
    /// Writes sText to a temporary file and uploads it to the folder and name split from sPath.
    /// </summary>
    private static int Upload(string sPath, string sUser, string sPassword, int nOverwrite, string sText)
    {
      string sFile = Path.GetTempFileName();
      File.WriteAllText(sFile, sText);
      return GWin32Support.Upload(Url, Path.GetDirectoryName(sPath), Path.GetFileName(sPath), sUser, sPassword, nOverwrite, sFile);
    }

    [Fact]
    public void UploadDownloadDelete()
    {
      Assert.Equal(0, Upload("w32/sub/a.txt", User, Password, 0, "upload content"));
      Assert.Equal("upload content", File.ReadAllText(Stored("w32/sub/a.txt")));
      // With nOverwrite 0, an existing file is refused with -1.
      Assert.Equal(-1, Upload("w32/sub/a.txt", User, Password, 0, "again"));
      Assert.StartsWith("Connection error : ", Assert.Throws<Exception>(() => Upload("w32/b.txt", User, "wrong", 1, "")).Message);

      string sCopy = Path.GetTempFileName();
      Assert.Equal(0, GWin32Support.Download(Url, "w32/sub", "a.txt", User, Password, sCopy));
      Assert.Equal("upload content", File.ReadAllText(sCopy));

      Assert.Equal(0, GWin32Support.Delete(Url, User, Password, "w32/sub", "a.txt"));
      Assert.False(File.Exists(Stored("w32/sub/a.txt")));
      // Deleting the now missing file gives -1.
      Assert.Equal(-1, GWin32Support.Delete(Url, User, Password, "w32/sub", "a.txt"));
    }

    [Fact]
    public void Search()
    {
      Upload("search/first-document.txt", User, Password, 1, "Alpha and beta");
      Upload("search/deeper/second-document.txt", User, Password, 1, "BETA then alpha");
      Upload("search/third.txt", User, Password, 1, "alpha only");
      // The result is "+" followed by the matching paths joined by '|'. Matching ignores case and
      // needs every term, so third.txt, which has no beta, is left out. "search/deeper" narrows
      // the search to that folder.
      Assert.Equal("+search/deeper/second-document.txt|search/first-document.txt", GWin32Support.Search(Url, User, Password, "", "alpha|beta"));
      Assert.Equal("+search/deeper/second-document.txt", GWin32Support.Search(Url, User, Password, "search/deeper", "alpha|beta"));
      Assert.StartsWith("+-Connection error : ", GWin32Support.Search(Url, User, "wrong", "", "alpha"));
    }

    [Fact]
    public void InitialiseChecksTheAdmin()
    {
      Assert.True(Admin().IsConnected);
      GWsUserAdmin oAdmin = new GWsUserAdmin();
      Assert.False(oAdmin.Initialise(AdminUrl, "admin", "wrong", null, null));
      // A wrong admin password leaves ErrNum 1 and a non-empty ErrText.
      Assert.Equal(1, oAdmin.ErrNum);
      Assert.NotEmpty(oAdmin.ErrText);
    }

    [Fact]
    public void SavedUserReadsBackLogsInAndCanBeDisabled()
    {
      GWsUserAdmin oAdmin = Admin();
      Assert.False(oAdmin.WS_UserExists("saved"));
      // An unknown user is reported with ErrNum 2.
      Assert.Equal(2, oAdmin.ErrNum);
      Assert.True(oAdmin.WS_SaveUserDef(new GUserDef { Name = "saved", Password = "pw" }));
      Assert.True(oAdmin.WS_UserExists("saved"));
      GUserDef oDef;
      Assert.True(oAdmin.WS_GetUserDef("saved", out oDef));
      Assert.Equal("pw", oDef.Password);
      Assert.Equal(0, Upload("saved/s.txt", "saved", "pw", 1, "s"));

      string[] users;
      bool[] enabled;
      Assert.True(oAdmin.WS_DisableUser("saved"));
      // Returns the count, with names and enabled flags in matching order; the two users are user1
      // from the fixture and saved.
      Assert.Equal(2, oAdmin.WS_GetAllUsers(out users, out enabled));
      Assert.Equal(new[] { "saved", User }, users);
      Assert.Equal(new[] { false, true }, enabled);
      // A disabled user's login fails, so the upload throws, and enabling the user lets the same
      // upload succeed again.
      Assert.Throws<Exception>(() => Upload("saved/s.txt", "saved", "pw", 1, "s"));
      Assert.True(oAdmin.WS_EnableUser("saved"));
      Assert.Equal(0, Upload("saved/s.txt", "saved", "pw", 1, "s"));
    }
  }
}
