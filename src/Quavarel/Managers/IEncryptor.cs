namespace Quavarel.Managers
{
    /// <summary>
    /// Encrypts text (returned as Base64) or raw bytes.
    /// </summary>
    public interface IEncryptor
    {
        string Encrypt(string plainText);
        byte[] Encrypt(byte[] plainData);
    }
}
