// Stand-in for the WsDms server's GWsDms service: sessions by name and password or by certificate,
// and files as real files and folders under the data folder.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using Telvovio.WsDms.Common;
using static WsDmsServer.WsDmsStore;

namespace WsDmsServer
{
  [ServiceContract(Namespace = "http://tempuri.org/")]
  public class GWsDmsService
  {
    private class Session
    {
      public string UploadPath;
      public long UploadSize;
    }

    private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    private readonly Dictionary<string, string> challenges = new Dictionary<string, string>();

    private static string NewKey(out byte[] raw) => Convert.ToBase64String(raw = RandomNumberGenerator.GetBytes(16));

    private static string Map(string folder, string file = "") => Path.Combine(DataFolder, folder.Trim('/'), file);

    private Session Get(string ticket)
    {
      Must(ticket != null && sessions.ContainsKey(ticket), "Unknown ticket");
      return sessions[ticket];
    }

    [OperationContract]
    public bool WsConnectPlain(string user, string password, out string ticket, out string errorText)
    {
      string t = null;
      bool ok = Run(out errorText, () =>
      {
        Must(Users.TryGetValue(user, out var def) && def.Password == password, "Wrong user name or password");
        Must(!Disabled.Contains(user), "User is disabled");
        sessions[t = NewKey(out _)] = new Session();
      });
      ticket = t;
      return ok;
    }

    /// <summary>A random challenge, tied to the user's certificate in the certificate folder.</summary>
    [OperationContract]
    public string WsHelloSession(string user)
    {
      string challenge = NewKey(out _);
      Run(out _, () => challenges[challenge] = user);
      return challenge;
    }

    /// <summary>A new ticket, encrypted for the certificate that verifies the signed challenge.</summary>
    [OperationContract]
    public bool WsConnectSession(string signature, out string ticket, out string errorText)
    {
      string t = null;
      bool ok = Run(out errorText, () =>
      {
        byte[] sig = Convert.FromBase64String(signature);
        foreach (var c in challenges)
        {
          string cer = Path.Combine(CertificateFolder, c.Value + ".cer");
          if (!File.Exists(cer))
            continue;
          using RSA rsa = X509CertificateLoader.LoadCertificateFromFile(cer).GetRSAPublicKey();
          if (!rsa.VerifyData(Encoding.UTF8.GetBytes(c.Key), sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            continue;
          challenges.Remove(c.Key);
          sessions[NewKey(out byte[] raw)] = new Session();
          t = Convert.ToBase64String(rsa.Encrypt(raw, RSAEncryptionPadding.OaepSHA1));
          return;
        }
        Must(false, "Signature verification failed");
      });
      ticket = t;
      return ok;
    }

    [OperationContract]
    public void WsDisconnect(string ticket) => Run(out _, () => sessions.Remove(ticket ?? ""));

    [OperationContract]
    public bool WsMakeDir(string ticket, string folder, out string errorText) => Run(out errorText, () =>
    {
      Get(ticket);
      Must(!Directory.Exists(Map(folder)), "Folder exists : " + folder);
      Directory.CreateDirectory(Map(folder));
    });

    [OperationContract]
    public bool WsUploadStart(string ticket, string folder, string file, long size, bool overwrite, out string errorText) => Run(out errorText, () =>
    {
      Session s = Get(ticket);
      Must(overwrite || !File.Exists(Map(folder, file)), "File exists : " + file);
      Directory.CreateDirectory(Map(folder));
      File.WriteAllBytes(Map(folder, file) + ".upload", new byte[0]);
      s.UploadPath = Map(folder, file);
      s.UploadSize = size;
    });

    [OperationContract]
    public bool WsUploadNext(string ticket, byte[] data, out string errorText) => Run(out errorText, () =>
    {
      Session s = Get(ticket);
      Must(s.UploadPath != null, "No upload started");
      using FileStream fs = new FileStream(s.UploadPath + ".upload", FileMode.Append);
      fs.Write(data ?? new byte[0]);
    });

    [OperationContract]
    public bool WsUploadFinishCRC(string ticket, DateTime opStart, DateTime opEnd, out string sha1, out string errorText)
    {
      string hash = null;
      bool ok = Run(out errorText, () =>
      {
        Session s = Get(ticket);
        Must(s.UploadPath != null, "No upload started");
        string temp = s.UploadPath + ".upload", path = s.UploadPath;
        s.UploadPath = null;
        bool whole = new FileInfo(temp).Length == s.UploadSize;
        if (!whole)
          File.Delete(temp);
        Must(whole, "Size differs from the size announced");
        File.Move(temp, path, true);
        hash = GWsdmsCommon.FileSHA1(path);
      });
      sha1 = hash;
      return ok;
    }

    [OperationContract]
    public bool WsDownload(string ticket, string folder, string file, long offset, int count, out byte[] data, out long size, out DateTime lastWrite, out string errorText)
    {
      byte[] d = new byte[0];
      FileInfo fi = new FileInfo(Map(folder, file));
      bool ok = Run(out errorText, () =>
      {
        Get(ticket);
        Must(fi.Exists, "File not found : " + file);
        using FileStream fs = fi.OpenRead();
        fs.Position = offset;
        d = new byte[Math.Max(0, Math.Min(count, fs.Length - offset))];
        fs.ReadExactly(d);
      });
      data = d;
      size = ok ? fi.Length : 0;
      lastWrite = ok ? fi.LastWriteTime : DateTime.MinValue;
      return ok;
    }

    [OperationContract]
    public bool WsList(string ticket, string folder, out string[] folders, out string[] files, out string errorText)
    {
      string[] d = null, f = null;
      bool ok = Run(out errorText, () =>
      {
        Get(ticket);
        d = Directory.GetDirectories(Map(folder)).Select(Path.GetFileName).ToArray();
        f = Directory.GetFiles(Map(folder)).Select(Path.GetFileName).ToArray();
      });
      folders = d;
      files = f;
      return ok;
    }

    [OperationContract]
    public bool WsDeleteFile(string ticket, string folder, string file, out string errorText) => Run(out errorText, () =>
    {
      Get(ticket);
      Must(File.Exists(Map(folder, file)), "File not found : " + file);
      File.Delete(Map(folder, file));
    });

    [OperationContract]
    public bool WsCopyFile(string ticket, string folder, string file, string destFolder, string destFile, bool overwrite, bool move, out string errorText) => Run(out errorText, () =>
    {
      Get(ticket);
      Must(File.Exists(Map(folder, file)), "File not found : " + file);
      Must(overwrite || !File.Exists(Map(destFolder, destFile)), "File exists : " + destFile);
      Directory.CreateDirectory(Map(destFolder));
      if (move)
        File.Move(Map(folder, file), Map(destFolder, destFile), overwrite);
      else
        File.Copy(Map(folder, file), Map(destFolder, destFile), overwrite);
    });

    /// <summary>Paths of the files under the folder whose text holds every word, ignoring case.</summary>
    [OperationContract]
    public bool WsFullTextSearch(string ticket, string folder, string[] words, out string[] files, out string errorText)
    {
      string[] f = null;
      bool ok = Run(out errorText, () =>
      {
        Get(ticket);
        f = Directory.GetFiles(Map(folder), "*", SearchOption.AllDirectories)
          .Where(p => words.All(w => File.ReadAllText(p).Contains(w, StringComparison.OrdinalIgnoreCase)))
          .Select(p => Path.GetRelativePath(DataFolder, p).Replace('\\', '/')).OrderBy(p => p).ToArray();
      });
      files = f;
      return ok;
    }
  }
}
