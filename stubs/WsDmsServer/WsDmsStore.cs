// Stand-in for the WsDms server: settings and the one user store of both services.
using System.Xml.Serialization;

namespace WsDmsServer
{
  [XmlType(Namespace = "http://tempuri.org/")]
  public class GUserDef
  {
    public string Name;
    public string Password;
  }

  public static class WsDmsStore
  {
    public static string DataFolder, CertificateFolder, AdminName, AdminPassword;
    public static readonly Dictionary<string, GUserDef> Users = new Dictionary<string, GUserDef>();
    public static readonly HashSet<string> Disabled = new HashSet<string>();

    public static void Must(bool condition, string errorText)
    {
      if (!condition)
        throw new InvalidOperationException(errorText);
    }

    /// <summary>
    /// Runs the action under the store's lock; an exception becomes false and its message.
    /// </summary>
    public static bool Run(out string errorText, Action action)
    {
      errorText = "";
      try
      {
        lock (Users)
          action();
        return true;
      }
      catch (Exception ex)
      {
        errorText = ex.Message;
        return false;
      }
    }
  }
}
