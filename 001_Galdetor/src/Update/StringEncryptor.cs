namespace Galdetor.Update
{
    /// <summary>
    /// Stand-in for the decoder of the update server's hidden credentials (the field-trial user
    /// name and password, ContentUpdater.DownloadWebFile).
    /// </summary>
    /// <remarks>
    /// This build holds no hidden credentials and decodes none: Resources.FTName and
    /// Resources.FTPassword are empty, so ContentUpdater never asks for credentials and the
    /// field-trial download goes to the local update stand-in without them. Should a non-empty
    /// value reach Decrypt all the same, it refuses by returning null, and the request is sent
    /// without a user name or password.
    /// </remarks>
    public static class StringEncryptor
    {
        /// <summary>
        /// Always null: this build has no decoder.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            return null;
        }
    }
}
