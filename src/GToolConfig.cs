/*
 * Holds the settings a tool is given: network credentials, a WsDms client, a server folder with
 * its file names, and two parameterless callbacks for when the tool starts and finishes.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Telvovio.Security.Service;
using Telvovio.General;
using System.Security.Policy;



namespace Telvovio.WsDms.Client
{
  public class GToolConfig
  {
    public delegate void ToolStartsDelegate();
    public delegate void ToolFinishedDelegate();

    public System.Net.NetworkCredential moNetCredentials;
    public Telvovio.WsDms.Client.GWsDmsClient WsDmsClient;

    public string ThisLibFullPath = "";
    public string ServerFolder;
    public string[] ServerFiles;

    public GToolConfig.ToolStartsDelegate ToolStarts;
    public GToolConfig.ToolFinishedDelegate ToolFinished;
  }
}
