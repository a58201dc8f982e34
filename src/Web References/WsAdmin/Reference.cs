/*
 * SOAP client proxy for the GWsAdmin service on SoapHttpClientProtocol. Each method sends its
 * in-arguments to the operation of the same name through Invoke and unpacks the reply array:
 * element 0 is the return value and the rest are out-parameters in declared order. Every method
 * but Ping takes the admin name and password and pairs a bool result with errNum and errText.
 * GUserDef is the user record these calls exchange.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Telvovio.WsDms.Client.WsAdmin
{
  /// <summary>
  /// With no Action given, SoapDocumentMethod derives each SOAP action from this namespace and the
  /// method name, so both have to match the service's.
  /// </summary>
  [WebServiceBinding(Name = "GWsAdminSoap", Namespace = "http://tempuri.org/")]
  public class GWsAdmin : SoapHttpClientProtocol
  {
    public GWsAdmin()
    {
      // Default endpoint; setting Url afterwards points the proxy elsewhere.
      Url = "http://localhost:5080/GWsAdmin.asmx";
    }

    [SoapDocumentMethod]
    public string Ping()
    {
      return (string)Invoke("Ping", new object[0])[0];
    }

    [SoapDocumentMethod]
    public bool CheckAdmin(string adminName, string adminPass, out int errNum, out string errText)
    {
      object[] results = Invoke("CheckAdmin", new object[] { adminName, adminPass });
      errNum = (int)results[1];
      errText = (string)results[2];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool GetAllUsers(string adminName, string adminPass, out string[] users, out bool[] enabled, out int errNum, out string errText)
    {
      object[] results = Invoke("GetAllUsers", new object[] { adminName, adminPass });
      users = (string[])results[1];
      enabled = (bool[])results[2];
      errNum = (int)results[3];
      errText = (string)results[4];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool GetUserDef(string adminName, string adminPass, string userName, out GUserDef userDef, out int errNum, out string errText)
    {
      object[] results = Invoke("GetUserDef", new object[] { adminName, adminPass, userName });
      userDef = (GUserDef)results[1];
      errNum = (int)results[2];
      errText = (string)results[3];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool SaveUserDef(string adminName, string adminPass, GUserDef userDef, out int errNum, out string errText)
    {
      object[] results = Invoke("SaveUserDef", new object[] { adminName, adminPass, userDef });
      errNum = (int)results[1];
      errText = (string)results[2];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool UserExists(string adminName, string adminPass, string userName, out int errNum, out string errText)
    {
      object[] results = Invoke("UserExists", new object[] { adminName, adminPass, userName });
      errNum = (int)results[1];
      errText = (string)results[2];
      return (bool)results[0];
    }

    [SoapDocumentMethod]
    public bool EnableDisableUser(string adminName, string adminPass, string userName, bool enable, out int errNum, out string errText)
    {
      object[] results = Invoke("EnableDisableUser", new object[] { adminName, adminPass, userName, enable });
      errNum = (int)results[1];
      errText = (string)results[2];
      return (bool)results[0];
    }
  }

  /// <summary>
  /// XmlSerializer carries the two public fields as Name and Password elements in this namespace.
  /// </summary>
  [XmlType(Namespace = "http://tempuri.org/")]
  public class GUserDef
  {
    public string Name;
    public string Password;
  }
}
