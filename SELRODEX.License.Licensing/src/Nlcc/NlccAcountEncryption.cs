/*
 * Packs a user name or email and a password into one string joined by the character 0x04, then
 * encrypts it with the internal Encryption class. Decrypting reverses this, splits on the same
 * character and takes the first two pieces.
 */
namespace SELRODEX.License.Licensing.Nlcc
{
    using SELRODEX.License.Licensing.Internal;

    public static class NlccAcountEncryption
    {
        private const char Delimeter = (char)0x04;

        public static string EncryptAccount(string usernameOrEmail, string password)
        {
            using (var encryption = new Encryption())
            {
                var args = string.Format("{0}{1}{2}", usernameOrEmail, Delimeter, password);
                return encryption.Encrypt(args);
            }
        }

        public static void DecryptAccount(string encryptedAccountInfo, out string usernameOrEmail, out string password)
        {
            using (var encryption = new Encryption())
            {
                var args = encryption.Decrypt(encryptedAccountInfo);
                var items = args.Split(Delimeter);
                usernameOrEmail = items[0];
                password = items[1];
            }
        }
    }
}
