/*
 * Runs the asynchronous transfer calls of GWsDmsClientAsn against the shared server, each test
 * with its own connected client and its own local folder under Root. Run hands every call a
 * callback that records each reported text and percent, and it blocks until C_STOP_DELEGATE, so
 * the assertions see finished work. Stored results are read back as real files through Stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Telvovio.WsDms.Client;
using Xunit;
using static Telvovio.WsDms.Client.GWsDmsClientAsn;
using static Telvovio.WsDms.Tests.ServerFixture;

namespace Telvovio.WsDms.Tests
{
  [Collection("server")]
  public class ClientAsnTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so the client, folder and percent list are never
    /// shared between tests.
    /// </summary>
    private readonly GWsDmsClientAsn moClient = new GWsDmsClientAsn(Url, null, null);
    private readonly string msLocal = Path.Combine(Root, Guid.NewGuid().ToString("N"));
    private readonly List<int> moPercents = new List<int>();

    public ClientAsnTests()
    {
      string sError;
      Assert.True(moClient.ConnectPlain(User, Password, out sError));
      // LocalFiles writes names such as "sub/b.txt" without creating folders, so sub must exist
      // first.
      Directory.CreateDirectory(Path.Combine(msLocal, "sub"));
    }

    /// <summary>
    /// Starts an Asn call and gathers its texts up to C_STOP_DELEGATE; goOn answers each text.
    /// </summary>
    private List<string> Run(Action<Telvovio.General.ProcessFileDelegate> start, bool goOn = true)
    {
      List<string> texts = new List<string>();
      ManualResetEvent stopped = new ManualResetEvent(false);
      // The callback's answer steers the call: with goOn false only C_START_DELEGATE gets true and
      // every later text gets false, and FilesSets relies on that to find no file stored.
      start((sText, nPercent) =>
      {
        texts.Add(sText);
        moPercents.Add(nPercent);
        if (sText == C_STOP_DELEGATE)
          stopped.Set();
        return goOn || sText == C_START_DELEGATE;
      });
      // Fails instead of hanging if C_STOP_DELEGATE does not come within 60 seconds.
      Assert.True(stopped.WaitOne(60000));
      return texts;
    }

    private string[] LocalFiles(params string[] Names)
    {
      foreach (string sName in Names)
        File.WriteAllText(Path.Combine(msLocal, sName), "content of " + sName);
      return Names.Select(s => Path.Combine(msLocal, s)).ToArray();
    }

    private static bool Message(string sText)
    {
      return sText.StartsWith(C_MESSAGE);
    }

    [Fact]
    public void UploadAndDownloadFolder()
    {
      LocalFiles("a.txt", ".hidden", "sub/b.txt");
      List<string> texts = Run(d => moClient.UploadFolderAsn(msLocal, "tree", true, false, false, d));
      // Only texts starting with "C_" are compared, and they must be exactly these three in this
      // order.
      Assert.Equal(new[] { C_START_DELEGATE, C_REPOPULATE_FOLDERS + "|tree", C_STOP_DELEGATE }, texts.Where(s => s.StartsWith("C_")));
      Assert.Equal("content of sub/b.txt", File.ReadAllText(Stored("tree/sub/b.txt")));
      Assert.False(File.Exists(Stored("tree/.hidden")));
      // Repeating the upload with the last two flags true also stores .hidden, which the first
      // call left out.
      Run(d => moClient.UploadFolderAsn(msLocal, "tree", true, true, true, d));
      Assert.True(File.Exists(Stored("tree/.hidden")));

      string sTarget = Path.Combine(msLocal, "down");
      Assert.DoesNotContain(Run(d => moClient.DownlopadFolderAsn(sTarget, "tree", true, false, d)), Message);
      Assert.Equal("content of sub/b.txt", File.ReadAllText(Path.Combine(sTarget, "sub", "b.txt")));
      // The same download into the now filled target must report at least one C_MESSAGE text,
      // while the first one reported none.
      Assert.Contains(Run(d => moClient.DownlopadFolderAsn(sTarget, "tree", true, false, d)), Message);
    }

    [Fact]
    public void FilesSets()
    {
      string[] names = { "1.txt", "2.txt" };
      Assert.DoesNotContain(Run(d => moClient.UploadFilesSetAsn("set", LocalFiles("s.txt"), false, d), false), Message);
      Assert.False(File.Exists(Stored("set/s.txt")));
      Run(d => moClient.UploadFilesSetAsn("set", LocalFiles(names), false, d));
      Assert.Equal("content of 2.txt", File.ReadAllText(Stored("set/2.txt")));

      Run(d => moClient.DownloadFilesSetAsn(Path.Combine(msLocal, "sub"), "set", names, d));
      string sOne = Path.Combine(msLocal, "sub", "1.txt");
      DateTime dtUpToDate = File.GetLastWriteTime(sOne);
      Assert.Equal("content of 1.txt", File.ReadAllText(sOne));
      // Both local copies are overwritten; 1.txt gets back the time of its downloaded copy and
      // 2.txt a time a day earlier, and after the next download only 2.txt holds the server
      // content again.
      LocalFiles("sub/1.txt", "sub/2.txt");
      File.SetLastWriteTime(sOne, dtUpToDate);
      File.SetLastWriteTime(Path.Combine(msLocal, "sub", "2.txt"), DateTime.Now.AddDays(-1));
      Run(d => moClient.DownloadFilesSetAsn(Path.Combine(msLocal, "sub"), "set", names, true, true, false, null, d));
      Assert.Equal("content of sub/1.txt", File.ReadAllText(sOne));
      Assert.Equal("content of 2.txt", File.ReadAllText(Path.Combine(msLocal, "sub", "2.txt")));

      Run(d => moClient.CopyFilesSetAsn("set", "copy", names, d));
      Assert.True(File.Exists(Stored("set/1.txt")) && File.Exists(Stored("copy/1.txt")));
      // Moving must report C_REPOPULATE_FILES for the source folder and leave no file in it.
      Assert.Contains(C_REPOPULATE_FILES + "|copy", Run(d => moClient.MoveFilesSetAsn("copy", "moved", names, d)));
      Assert.True(!File.Exists(Stored("copy/2.txt")) && File.Exists(Stored("moved/2.txt")));
      Run(d => moClient.DeleteFilesSetAsn("moved", names, d));
      Assert.Empty(Directory.GetFiles(Stored("moved")));
    }

    [Fact]
    public void EncryptedSetDecryptsWithItsKeys()
    {
      string[] names = { "1.txt", "2.txt" };
      List<string> texts = Run(d => moClient.UploadFilesSetAsn("enc", LocalFiles(names), true, d));
      Assert.NotEqual("content of 1.txt", File.ReadAllText(Stored("enc/1.txt")));
      // The keys are the fourth '|'-separated field of the C_SEND_KEY texts for folder enc, one
      // for each uploaded file, and they are passed back in that order to decrypt.
      string[] keys = texts.Where(s => s.StartsWith(GWsDmsClient.C_SEND_KEY + "|enc|")).Select(s => s.Split('|')[3]).ToArray();
      Assert.Equal(2, keys.Length);
      Run(d => moClient.DownloadFilesSetAsn(Path.Combine(msLocal, "sub"), "enc", names, true, false, true, keys, d));
      Assert.Equal("content of 2.txt", File.ReadAllText(Path.Combine(msLocal, "sub", "2.txt")));
    }

    [Fact]
    public void UploadAndDownloadDataReportProgress()
    {
      string sFile = Path.Combine(msLocal, "big.bin");
      byte[] data = new byte[2500000];
      new Random(1).NextBytes(data);
      File.WriteAllBytes(sFile, data);
      Assert.Contains(C_REPOPULATE_FILES + "|data|big.bin", Run(d => moClient.UploadDataAsn(sFile, "data", "big.bin", 1, d)));
      Assert.Contains(40, moPercents);
      Assert.Equal(data, File.ReadAllBytes(Stored("data/big.bin")));

      // Percents gather over all Run calls, so clearing here lets 80 come only from the download.
      moPercents.Clear();
      Assert.DoesNotContain(Run(d => moClient.DownloadDataAsn(sFile, "data", "big.bin", d)), Message);
      Assert.Contains(80, moPercents);
      Assert.Equal(data, File.ReadAllBytes(sFile));
    }
  }
}
