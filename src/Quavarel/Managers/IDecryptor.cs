namespace Quavarel.Managers
{
    /// <summary>
    /// Reverses IEncryptor: Base64 text back to the original text, or raw bytes back to raw bytes.
    /// </summary>
    public interface IDecryptor
    {
        string Decrypt(string cipherText);
        byte[] Decrypt(byte[] cipherData);
    }
}
