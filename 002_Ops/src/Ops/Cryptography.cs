using System;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using System.IO;

namespace Ops
{
    /// <summary>
    /// Class that performs criptographical operations
    /// </summary>
    public class Cryptography
    {
        #region Primary hash functions

        /// <summary>
        /// Generates the MD5 hash from a string.
        /// </summary>
        /// <param name="inputString">Input string</param>
        /// <returns>Hash value</returns>
        public static string GetHash(string inputString)
        {
            string s = string.Empty;

            try
            {
                MD5Digest md5 = new MD5Digest();
                byte[] bytes = Encoding.Unicode.GetBytes(inputString);
                md5.BlockUpdate(bytes, 0, bytes.Length);
                byte[] res = new byte[md5.GetDigestSize()];
                md5.DoFinal(res, 0);
                s = Convert.ToBase64String(res);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetHash: error generating hash - " + ex.Message);
            }

            return s;
        }

        /// <summary>
        /// Generates the MD5 hash from a byte array.
        /// </summary>
        /// <param name="inputArray">Input byte array</param>
        /// <returns>Hash value</returns>
        public static string GetHash(byte[] inputArray)
        {
            string s = string.Empty;

            try
            {
                MD5Digest md5 = new MD5Digest();
                md5.BlockUpdate(inputArray, 0, inputArray.Length);
                byte[] res = new byte[md5.GetDigestSize()];
                md5.DoFinal(res, 0);
                s = Convert.ToBase64String(res);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetHash: error generating hash for product id - " + ex.Message);
            }
            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "GetHash: hash for product id is - " + s);

            return s;
        }

        /// <summary>
        /// Generates the SHA1 hash from a string.
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>Hash value</returns>
        public static string SHA1Hash(string input)
        {
            byte[] hash=null;
            Sha1Digest sha = new Sha1Digest();
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            sha.BlockUpdate(bytes, 0, bytes.Length);
            hash = new byte[sha.GetDigestSize()];
            sha.DoFinal(hash, 0);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Generates the SHA-256 hash from a byte array
        /// </summary>
        /// <param name="text">the byte array to hash</param>
        /// <returns>The hash in a string</returns>
        public static string Sha256Hash(byte[] text)
        {

            Sha256Digest digest = new Sha256Digest();
            byte[] result = new byte[digest.GetDigestSize()];
            digest.BlockUpdate(text, 0, text.Length);
            digest.DoFinal(result, 0);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sb.Append(result[i].ToString("X2")); // for lowercase "x2"
            return sb.ToString();
        }
        #endregion


        #region DecodeRSAPublicKey

        public static RsaKeyParameters DecodeRSAPublicKey()
        {
            byte[] binarykey = new byte[15];
            string stringkey ="MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA2+eCXJsjpT48znitovh5p97GefnM42Whn9l7T9D1Fgl3lVZb5DkPLrwy49ftlBJioja+65QGr1AW3HTmd/NRGm7PhBwD6KgeEpgj4G4sdfOQ+ejThoUenHr/R9PQeavFjz9yK782+erK97ISH/8+UTUaS9Z4lOYlNbNjUEqWlAn6uLYsXKX+vCG7cytTIV8EpshsSdxiokRZs7cBh7MeyFDwBFeOnPMWNfBacw8YnDrayd1Hd9sMsWx7DYNPKSnoZou684zQLPSApB2NngUf9abovm/4vsFX8NsMzTU/NHdP8a70PXp/UYhtMjLEYFx8ywmGwoBxOU7rqLxkNXH4TQIDAQAB";
            byte[] publicKey = System.Convert.FromBase64String(stringkey);
            // --------  Set up stream to decode the asnkey  ------
            MemoryStream mem = new MemoryStream(publicKey);
            BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
            byte bt = 0;
            UInt16 twobytes = 0;
            // data read as little endian order (actual data order for Sequence is 30 81)
            byte[] SeqOID = {0x30,  0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 
		                    0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00};

            try
            {
                 twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                binarykey = binr.ReadBytes(15);
                if (!CompareBytearrays(binarykey, SeqOID))	//make sure Sequence for OID is correct
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8203)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x00)     //expect null byte next
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binr.ReadByte();	// read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte();	//advance 2 bytes
                    lowbyte = binr.ReadByte();
                }
                else
                    return null;
                byte[] modint = {lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                int firstbyte = binr.PeekChar();
                if(firstbyte==0x00)
                {  //if first byte (highest order) of modulus is zero, don't include it
                    binr.ReadByte();	//skip this null byte
                    modsize -= 1;   //reduce modulus buffer size by 1
                }

                byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

                if (binr.ReadByte() != 0x02)            //expect an Integer for the exponent data
                    return null;
                int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
                byte[] exponent = binr.ReadBytes(expbytes);
                RsaKeyParameters RSAKeyInfo = new RsaKeyParameters(false ,new BigInteger(1,modulus) ,new BigInteger(1,exponent));
                return RSAKeyInfo;
            }

           finally
           {
               binr.Close();
           }
        }
        
        /// <summary>
        /// Compare two byte arrais
        /// </summary>
        /// <param name="a">first array</param>
        /// <param name="b">second array</param>
        /// <returns>true if the arrays are equal</returns>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }
    
        #endregion

        #region Salted SHA1 functions

        /// <summary>
        /// Compute hash function on a string
        /// </summary>
        /// <param name="inputString">the string to hash</param>
        /// <param name="saltBytes">the salt bytes</param>
        /// <returns>the hashed string</returns>
        public static string ComputeHashString(string inputString, byte[] saltBytes)
        {
            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashString: Begining");

            // Convert plain text into a byte array.
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(inputString);

            // Allocate array, which will hold plain text and salt.
            byte[] plainAndSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];
            // Copy plain text bytes into resulting array.
            int i;
            for (i = 0; i < plainTextBytes.Length; i++)
                plainAndSaltBytes[i] = plainTextBytes[i];

            // Append salt bytes to the resulting array.
            for (i = 0; i < saltBytes.Length; i++)
                plainAndSaltBytes[plainTextBytes.Length + i] = saltBytes[i];

            Sha1Digest sha = new Sha1Digest();
            sha.BlockUpdate(plainAndSaltBytes, 0, plainAndSaltBytes.Length);

            // Allocate array, which will hold hash and salt.
            byte[] hash = new byte[sha.GetDigestSize()];
            sha.DoFinal(hash, 0);

            // Allocate array to give extra space for the salt.
            byte[] hashAndSaltBytes = new byte[hash.Length + saltBytes.Length];

            // Copy hash bytes into resulting array.
            for (int k = 0; k < hash.Length; k++)
                hashAndSaltBytes[k] = hash[k];

            // Append salt bytes to the result.
            for (int j = 0; j < saltBytes.Length; j++)
                hashAndSaltBytes[hash.Length + j] = saltBytes[j];

            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashString: Ending");

            // Convert result into a base64-encoded string.
            return Convert.ToBase64String(hashAndSaltBytes);
        }
      
        /// <summary>
        /// Compares a hash function
        /// </summary>
        /// <param name="inputText">the value to hash</param>
        /// <param name="hashValue">the result of hashing</param>
        /// <returns>TRUE/FALSE</returns>
        public static bool VerifyHash(string inputText, string hashValue)
        {
            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "VerifyHash: Begining");

            // Convert base64-encoded hash value into a byte array.
            byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

            // We must know size of hash (without salt).
            int hashSizeInBits = 160;
            // The value must hold at least the SHA1 hash.
            if (hashWithSaltBytes.Length < hashSizeInBits / 8)
                return false;

            // Allocate array to hold original salt bytes retrieved from hash.
            byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBits / 8];

            // Copy salt from the end of the hash to the new array.
            for (int i = 0; i < saltBytes.Length; i++)
                saltBytes[i] = hashWithSaltBytes[hashSizeInBits / 8 + i];

            // Compute a new hash string.
            string expectedHashString = ComputeHashString(inputText, saltBytes);

            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "VerifyHash: Ending with value - " + (hashValue == expectedHashString).ToString());

            // If the computed hash matches the specified hash, the plain text value must be correct.
            return (hashValue == expectedHashString);
        }
        #endregion
    }
   

}
