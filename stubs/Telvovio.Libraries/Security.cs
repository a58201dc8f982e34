// Stand-in for the maker's Telvovio.Security.Service library: RSA signing and decryption with an
// X509 certificate's private key, only the members that the client calls.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telvovio.General.ApplicationInterface;

namespace Telvovio.Security.Service
{
  public enum GHashAlgEnum
  {
    /// <summary>SHA-256</summary>
    GHashAlgDefault
  }

  public class GTimeStampInfo
  {
  }

  public class GCertificate
  {
    public GCertificate(X509Certificate2 certificate)
    {
      Certificate = certificate;
    }

    public X509Certificate2 Certificate { get; private set; }
  }

  public class GSignature
  {
    /// <summary>
    /// RSA signature (PKCS#1, SHA-256) of the data with the first certificate's private key.
    /// </summary>
    public void Sign(byte[] data, GCertificate[] certificates, DateTime signingTime, bool detached, GHashAlgEnum hashAlg, GTimeStampInfo timeStamp, out byte[] signature, out int algorithm, out string subject)
    {
      X509Certificate2 cert = certificates[0].Certificate;
      signature = cert.GetRSAPrivateKey().SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
      algorithm = (int)hashAlg;
      subject = cert.Subject;
    }
  }

  public class GCrypSupport
  {
    public GCrypSupport(IGSecServiceLog log)
    {
    }

    /// <summary>
    /// Decrypts RSA (OAEP SHA-1) encrypted data with the certificate's private key; false where it
    /// can't.
    /// </summary>
    public bool Decrypt(byte[] data, GCertificate certificate, ref byte[] result, ref int algorithm, ref string subject)
    {
      try
      {
        result = certificate.Certificate.GetRSAPrivateKey().Decrypt(data, RSAEncryptionPadding.OaepSHA1);
        subject = certificate.Certificate.Subject;
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
