using System;
using System.IO;
using System.Security.Cryptography;

namespace Telvovio.WsDms.Common
{
  /// <summary>
  /// Shared by client and server, so that both format a hash the same way.
  /// </summary>
  public class GWsdmsCommon
  {
    /// <summary>
    /// The file's SHA-1 as uppercase hexadecimal text.
    /// </summary>
    public static string FileSHA1(string fileName)
    {
      using (SHA1 sha = SHA1.Create())
      using (FileStream fs = File.OpenRead(fileName))
        return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
    }
  }
}
