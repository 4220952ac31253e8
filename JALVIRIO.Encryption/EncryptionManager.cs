/*
 * Wraps the Windows data protection API (ProtectedData) to turn a SecureString into Base64
 * ciphertext and back, using machine scope and a shared default entropy unless the caller supplies
 * others. Plain text passes through ConvertToInsecureString, which reads the SecureString via a
 * BSTR that is zeroed afterwards, and ConvertToSecureString, which builds a read-only
 * SecureString. The nested Hashing class produces Base64 salted SHA-1 and unsalted SHA-256 hashes,
 * and the random helpers supply passwords, entropy and salts.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;

namespace JALVIRIO.Encryption {
	public static class EncryptionManager {

        /// <summary>
        /// Used by both EncryptString and DecryptString when entropy is null; data protected with
        /// it can only be unprotected with the same bytes and scope.
        /// </summary>
        private static byte[] _defaultEntropy = Encoding.Unicode.GetBytes ( "DEFAULT_ENTROPY_PLACEHOLDER" );

		public static string EncryptString(SecureString input) {
			return EncryptString ( input, DataProtectionScope.LocalMachine );
		}

		public static string EncryptString(SecureString input, DataProtectionScope scope, byte[] entropy = null) {

			if ( entropy == null ) entropy = _defaultEntropy; 

			try {

				// Text is encoded as UTF-16 (Encoding.Unicode), matching the decoding in
				// DecryptString.
				byte[] encryptedData = ProtectedData.Protect(
													Encoding.Unicode.GetBytes ( ConvertToInsecureString ( input ) ),
													entropy,
													scope
											);

				return Convert.ToBase64String ( encryptedData );

			} catch {

				// Any failure, including a null input, yields null rather than an exception, so
				// callers must check the result.
				return null;

			}
        }



		public static SecureString DecryptString(string encryptedData) {
			return DecryptString ( encryptedData, DataProtectionScope.LocalMachine );
		}
        
        public static SecureString DecryptString(string encryptedData, DataProtectionScope scope, byte[] entropy = null) {

			if ( entropy == null ) entropy = _defaultEntropy;

            try {
             
                byte[] decryptedData = ProtectedData.Unprotect( Convert.FromBase64String ( encryptedData ),
																entropy,
																scope);
                return ConvertToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch (Exception e) {
                // Bad Base64 and protection failures (wrong scope or entropy) both surface as this
                // one exception type, with the cause kept as the inner exception.
                throw new CryptographicException("The data could not be decrypted.", e);
            }
        }

        public static SecureString ConvertToSecureString(string input) {

            var str = new SecureString();

            foreach (char c in input) {
				str.AppendChar(c);
			}

            // Read-only, so receivers cannot append to or change the secret.
            str.MakeReadOnly();

            return str;
        }

        public static string ConvertToInsecureString(SecureString input) {

			string insecureString = String.Empty;
			IntPtr bstrPtr = Marshal.SecureStringToBSTR ( input );

			try {
				
				insecureString = Marshal.PtrToStringBSTR ( bstrPtr );
					
			} finally {

				// Runs even if the conversion throws, so the unmanaged copy is always zeroed and
				// freed.
				Marshal.ZeroFreeBSTR ( bstrPtr );
				
			}

			return insecureString;

        }


        public static SecureString CreateRandomPassword(int PasswordLength) {
            string _allowedChars = "~!@#$%^&*()_+abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ23456789";

            Byte[] randomBytes = new Byte[PasswordLength];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);
            char[] chars = new char[PasswordLength];
            int allowedCharCount = _allowedChars.Length;

            for (int i = 0; i < PasswordLength; i++) {
                // The set holds 71 characters and leaves out l, I, 0 and 1; each random byte is
                // reduced modulo 71, e.g. byte 200 gives index 58, which is 'V'.
                chars[i] = _allowedChars[randomBytes[i] % allowedCharCount];
            }


            return ConvertToSecureString(new string(chars));
        }

        public static byte[] CreateRandomEntropy()
        {

            // The caller must keep these bytes and pass them to DecryptString to recover data
            // encrypted with them.
            var randomBytes = new Byte[16];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);
            return randomBytes;
        }

		public static class Hashing {

			public static bool ValidateSaltedHashString ( SecureString sensitiveString, int salt, string saltedHash ) {

				// Recomputes the hash with the same salt and compares the Base64 strings
				// ordinally.
				if ( ComputeSaltedHash ( sensitiveString, salt ) == saltedHash )
					return true;
				else
					return false;
			}
				
			public static string ComputeSaltedHash ( SecureString sensitiveString, int salt ) {


				UTF8Encoding Encoding = new UTF8Encoding();

				byte[] source = Encoding.GetBytes ( EncryptionManager.ConvertToInsecureString ( sensitiveString ) );
				// The salt is appended big-endian after the UTF-8 text, e.g. salt 0x01020304 adds
				// bytes 01 02 03 04.
				byte[] bytSalt = new byte[4];
				bytSalt[0] = (byte)(salt >> 24);
				bytSalt[1] = (byte)(salt >> 16);
				bytSalt[2] = (byte)(salt >> 8);
				bytSalt[3] = (byte)(salt);
						
				var buffer = new byte[source.Length + bytSalt.Length];
				Array.Copy ( source, 0, buffer, 0, source.Length );
				Array.Copy ( bytSalt, 0, buffer, source.Length, bytSalt.Length );

				byte[] unsaltedHash;

				using(var sha1 = SHA1.Create()) {
					unsaltedHash = sha1.ComputeHash ( buffer );
				}

				return Convert.ToBase64String ( unsaltedHash );

			}


			public static bool ValidateHashedString(SecureString sensitiveString, string hashedVersion) {

				string compare = ComputeHash(EncryptionManager.ConvertToInsecureString(sensitiveString));

				return (compare == hashedVersion );

			}


			public static string ComputeHash(string sensitiveString) {

				// Unsalted, and takes a plain string, unlike the SecureString-based methods.
				var byteString = Encoding.UTF8.GetBytes(sensitiveString);
				byteString = new SHA256Managed().ComputeHash(byteString);

				return Convert.ToBase64String(byteString);

			}

			public static Int32 CreateRandomSalt() {
				
				var randomBytes = new Byte[4];
				var rng = new RNGCryptoServiceProvider();
				rng.GetBytes(randomBytes);

				// Bytes combine big-endian; a first byte of 128 or more gives a negative salt,
				// e.g. 80 00 00 00 gives int.MinValue. ComputeSaltedHash's shifts turn it back
				// into the same four bytes.
				return (randomBytes[0] << 24) +
						(randomBytes[1] << 16) +
						(randomBytes[2] << 8) +
						(randomBytes[3]);

			}


		}

	}
 
}
