/*
 * Wraps the admin web service for user management and sends the stored admin name and password
 * with every call. Initialise sets the endpoint, credentials and proxy, then verifies them with a
 * ping and an admin check. It keeps the service object only if both pass, and IsConnected is true
 * exactly when that object exists. Each WS_ method checks IsConnected first; service calls that
 * take error out parameters update ErrNum and ErrText for reading afterwards.
 */
using System;
using System.Net;
using Telvovio.WsDms.Client.WsAdmin;


namespace Telvovio.WsDms.Client
{
  public class GWsUserAdmin
  {
    #region members
    private string msAdminName = "";
    private string msAdminPass = "";
    private System.Net.ICredentials moCredentials;
    private System.Net.IWebProxy moProxy;
    private Telvovio.WsDms.Client.WsAdmin.GWsAdmin moWsAdmin;
    private int mnErrNum = 0;
    private string msErrText = "";
    #endregion members

    #region con/de/struct
    //----------------------------------------------------
    public GWsUserAdmin()
    {
    }
    /// <summary>
    /// The result of Initialise is discarded here; check IsConnected to learn whether the
    /// connection and admin login succeeded.
    /// </summary>
    public GWsUserAdmin(string aUrl, string aAdminName, string aAdminPass, System.Net.ICredentials aCredentials, System.Net.IWebProxy aProxy)
    {
      this.Initialise(aUrl, aAdminName, aAdminPass, aCredentials, aProxy);
    }
    #endregion con/de/struct

    #region Inicializace - only UNI
    //----------------------------------------------------
    // inicializace tridy - overi spojeni a heslo admina, pri chybe vraci false
    public bool Initialise(string aUrl, string aAdminName, string aAdminPass, System.Net.ICredentials aCredentials, System.Net.IWebProxy aProxy)
    {
      this.msAdminName = aAdminName;
      this.msAdminPass = aAdminPass;
      this.moCredentials = aCredentials;
      this.moProxy = aProxy;

      // A new service object replaces any earlier one, so calling Initialise again resets the
      // state to this URL's outcome.
      moWsAdmin = new Telvovio.WsDms.Client.WsAdmin.GWsAdmin();
      moWsAdmin.Url = aUrl;

      // Null credentials or a null proxy leave the service object's own defaults in place.
      if (moCredentials != null)
        moWsAdmin.Credentials = moCredentials;
      if (moProxy != null)
        moWsAdmin.Proxy = moProxy;

      // Ping runs before CheckAdmin because both need moWsAdmin, and an unreachable server fails
      // with no admin error text.
      if (WS_Ping())  //overime spojeni
      {
        if (WS_CheckAdmin()) //overime heslo
          return true;
        else
        {
          // Clearing the object makes IsConnected false, so every later WS_ call returns false or
          // -1 without contacting the server.
          moWsAdmin = null;
          return false;
        }
      }
      else
      {
        moWsAdmin = null;
        return false;
      }
    }
    #endregion Inicializace - only UNI

    #region Wrapper na GWsDms funkce
    //----------------------------------------------------
    public bool WS_Ping()
    { // jednoduche overeni spojeni
      // Succeeds only when the reply starts with 'GWsAdmin'; exceptions from the call are not
      // caught here.
      return (this.IsConnected && moWsAdmin.Ping().StartsWith("GWsAdmin"));
    }

    //----------------------------------------------------
    public bool WS_CheckAdmin()
    { // jednoduche overeni spojeni z hlediska referencniho admina
      // Also fills ErrNum and ErrText from the server's answer.
      return (this.IsConnected && moWsAdmin.CheckAdmin(msAdminName, msAdminPass, out mnErrNum, out msErrText));
    }
    //----------------------------------------------------
    public int WS_GetAllUsers(out string[] users, out bool[] enabled)
    {
      // Both arrays start empty, so the out values are set even when not connected.
      users = new string[0];
      enabled = new bool[0];
      if (IsConnected)
      {
        // Returns the user count on success (3 users give 3, none give 0), -2 when the server
        // reports failure and -1 when not connected.
        if (moWsAdmin.GetAllUsers(msAdminName, msAdminPass, out users, out enabled, out mnErrNum, out msErrText))
          return users.Length;
        else
          return -2;
      }
      return -1;
    }
    //----------------------------------------------------
    public bool WS_GetUserDef(string usrname, out GUserDef UserDef)
    {
      // UserDef stays null when not connected.
      UserDef = null;
      if (IsConnected)
      {
        if (moWsAdmin.GetUserDef(msAdminName, msAdminPass, usrname, out UserDef, out mnErrNum, out msErrText))
          return true;
        else
          return false;
      }
      return false;
    }
    //----------------------------------------------------
    public bool WS_SaveUserDef(GUserDef UserDef)
    {
      if (IsConnected)
      {
        if (moWsAdmin.SaveUserDef(msAdminName, msAdminPass, UserDef, out mnErrNum, out msErrText))
          return true;
        else
          return false;
      }
      return false;
    }
    //----------------------------------------------------
    public bool WS_UserExists(string sUserName)
    {
      if (IsConnected)
      {
        // False also results when not connected, and in that case ErrNum and ErrText keep the
        // values of the previous call.
        if (moWsAdmin.UserExists(msAdminName, msAdminPass, sUserName, out mnErrNum, out msErrText))
          return true;
        else
          return false;
      }
      return false;
    }
    //----------------------------------------------------
    public bool WS_DisableUser(string sUserName)
    {
      if (IsConnected)
      {
        // Disable and enable both call EnableDisableUser and differ only in the flag, false here
        // and true below.
        if (moWsAdmin.EnableDisableUser(msAdminName, msAdminPass, sUserName, false, out mnErrNum, out msErrText))
          return true;
        else
          return false;
      }
      return false;
    }
    //----------------------------------------------------
    public bool WS_EnableUser(string sUserName)
    {
      if (IsConnected)
      {
        if (moWsAdmin.EnableDisableUser(msAdminName, msAdminPass, sUserName, true, out mnErrNum, out msErrText))
          return true;
        else
          return false;
      }
      return false;
    }
    #endregion Wrapper na GWsDms funkce

    #region Verejne funkce
    //----------------------------------------------------
    public bool IsConnected
    {
      get
      {
        // True only means a service object exists, which Initialise keeps after a successful ping
        // and admin check.
        return (moWsAdmin != null);
      }
    }
    //----------------------------------------------------
    public int ErrNum
    {
      get
      {
        return mnErrNum;
      }
    }
    //----------------------------------------------------
    public string ErrText
    {
      get
      {
        return msErrText;
      }
    }
    #endregion Verejne funkce
  } // GWsUserAdmin
}
