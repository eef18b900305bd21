using System;
using System.Security.Cryptography;
using System.Text;

namespace LauncherBase
{
    /// <summary>
    /// A fresh GUID for each game start, and the MD5 token made from it.
    /// </summary>
    public class MD5maker
    {
        public string GuidSeed { get; }
        public string HashToken { get; }

        public MD5maker()
        {
            GuidSeed = Guid.NewGuid().ToString();
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(GuidSeed)))
                    sb.Append(b.ToString("x2"));
                HashToken = sb.ToString();
            }
        }
    }
}
