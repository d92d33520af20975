using System;
using UnityEngine;
using Quavarel.Managers;

namespace Quavarel.Cryptography
{
    /// <summary>
    /// The framework's cipher for cached files (side-loaded assets). The key and IV are set on the
    /// component as Base64; without both there is no Encryptor/Decryptor and files stay plain.
    /// </summary>
    public class KoCryptography : KoSingletonManager<KoCryptography>
    {
        [SerializeField]
        protected string key;
        [SerializeField]
        protected string iv;

        protected KoRijndael cryptographer;

        protected override void Awake()
        {
            base.Awake();
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(iv))
            {
                cryptographer = new KoRijndael { Key = Convert.FromBase64String(key), IV = Convert.FromBase64String(iv) };
            }
        }

        public IEncryptor Encryptor
        {
            get { return cryptographer; }
        }

        public IDecryptor Decryptor
        {
            get { return cryptographer; }
        }
    }
}
