using System.Security;
using JALVIRIO.Encryption;

namespace JALVIRIO.Utilities.Authentication
{
  /// <summary>
  /// A user name and its password, kept encrypted with EncryptionManager. A default value is not
  /// Initialized.
  /// </summary>
  public struct UserCredentials
  {
    public UserCredentials(string userName, SecureString password)
    {
      UserName = userName;
      EncryptedPwd = EncryptionManager.EncryptString(password);
      Initialized = true;
    }

    public string UserName { get; }
    public string EncryptedPwd { get; }
    public bool Initialized { get; }
  }
}
