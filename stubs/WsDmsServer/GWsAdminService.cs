// Stand-in for the WsDms server's GWsAdmin service: user administration, checked against the admin
// name and password from the settings.
using System.ServiceModel;
using static WsDmsServer.WsDmsStore;

namespace WsDmsServer
{
  [ServiceContract(Namespace = "http://tempuri.org/")]
  public class GWsAdminService
  {
    /// <summary>
    /// 0 when the admin is right and the user (where one is named) known; 1 for a wrong admin, 2
    /// for an unknown user.
    /// </summary>
    private static bool Check(string adminName, string adminPass, string userName, out int errNum, out string errText)
    {
      errNum = adminName != AdminName || adminPass != AdminPassword ? 1 : userName != null && !Users.ContainsKey(userName) ? 2 : 0;
      errText = new[] { "", "Wrong admin name or password", "Unknown user : " + userName }[errNum];
      return errNum == 0;
    }

    [OperationContract]
    public string Ping() => "GWsAdmin stand-in";

    [OperationContract]
    public bool CheckAdmin(string adminName, string adminPass, out int errNum, out string errText) =>
      Check(adminName, adminPass, null, out errNum, out errText);

    [OperationContract]
    public bool GetAllUsers(string adminName, string adminPass, out string[] users, out bool[] enabled, out int errNum, out string errText)
    {
      lock (Users)
      {
        users = Users.Keys.OrderBy(u => u).ToArray();
        enabled = users.Select(u => !Disabled.Contains(u)).ToArray();
      }
      return Check(adminName, adminPass, null, out errNum, out errText);
    }

    [OperationContract]
    public bool GetUserDef(string adminName, string adminPass, string userName, out GUserDef userDef, out int errNum, out string errText)
    {
      bool ok = Check(adminName, adminPass, userName, out errNum, out errText);
      userDef = ok ? Users[userName] : null;
      return ok;
    }

    [OperationContract]
    public bool SaveUserDef(string adminName, string adminPass, GUserDef userDef, out int errNum, out string errText)
    {
      bool ok = Check(adminName, adminPass, null, out errNum, out errText);
      if (ok)
        lock (Users)
          Users[userDef.Name] = userDef;
      return ok;
    }

    [OperationContract]
    public bool UserExists(string adminName, string adminPass, string userName, out int errNum, out string errText) =>
      Check(adminName, adminPass, userName, out errNum, out errText);

    [OperationContract]
    public bool EnableDisableUser(string adminName, string adminPass, string userName, bool enable, out int errNum, out string errText)
    {
      bool ok = Check(adminName, adminPass, userName, out errNum, out errText);
      if (ok)
        lock (Users)
          if (enable)
            Disabled.Remove(userName);
          else
            Disabled.Add(userName);
      return ok;
    }
  }
}
