namespace elleFen
{
    using System;
    using System.Text;
    using System.Security;

    /// <summary>
    ///  Encrypt or descrypt.
    /// </summary>
    public sealed class DPAPICrypto
    {
        #region "Encrypt"

        /// <summary>
        /// DPAPI with CurrentUser scope means only the same Windows user can unprotect the result.
        /// The output is Base64. A null input throws.
        /// </summary>
        public string Encrypt(string plainText)
        {
            // first, convert the text to bytes
            byte[] data = _enc.GetBytes(plainText.ToCharArray());
            // then protect this in memory
            data = System.Security.Cryptography.ProtectedData.Protect(data, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);

            // return as base64 string
            return Convert.ToBase64String(data, Base64FormattingOptions.None);
        }

        public string Decrypt(string cypherText)
        {
            // Empty input comes back unchanged.
            if (cypherText == string.Empty) { return cypherText; }

            try
            {
                // first, convert the text to bytes
                var data = Convert.FromBase64String(cypherText);
                // then unprotect in memory
                data = System.Security.Cryptography.ProtectedData.Unprotect(data, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                // return as plaintext string
                return _enc.GetString(data);
            }
            catch
            {
                // Any failure, such as text that is not Base64 or data from another user, returns
                // the input unchanged. Callers therefore cannot tell a failed decrypt from plain
                // text.
                return cypherText;
            }
        }
        #endregion

        public static DPAPICrypto Instance
        {
            get { return _instance; }
        }
        private UTF8Encoding _enc = new UTF8Encoding();

        private DPAPICrypto()
        {
        }

        /// <summary>
        /// The single instance is created when the type initialises. The private constructor
        /// prevents any others.
        /// </summary>
        private static readonly DPAPICrypto _instance = new DPAPICrypto();
    }
}
