using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace backend
{
    /// <summary>
    /// Time, compression, file and array-string helpers. Static and stateless, so the socket thread
    /// can use them too.
    /// </summary>
    public static class Utils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // An encrypted file is salt, then IV, then the AES-256-CBC cipher text of the UTF-8 text.
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int KeyIterations = 10000;

        // User has only a private constructor and private setters marked JsonProperty. Dates are
        // kept as the strings they were written as.
        private static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None
        };

        #region Time

        /// <summary>
        /// Now, in milliseconds since the Unix epoch (UTC).
        /// </summary>
        public static long GetTimestampMS()
        {
            return GetTimestampMS(DateTime.UtcNow);
        }

        /// <summary>
        /// A time of unspecified kind is taken as UTC, since the server sends UTC times.
        /// </summary>
        public static long GetTimestampMS(DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local
                ? dateTime.ToUniversalTime()
                : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return (utc.Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime GetDateTimeFromMS(long ms)
        {
            return Epoch.AddTicks(ms * TimeSpan.TicksPerMillisecond);
        }

        public static float ToSeconds(long ms)
        {
            return ms / 1000f;
        }

        #endregion

        #region Server data

        /// <summary>
        /// The server sends a compressed result as Base64 text of gzip of the UTF-8 JSON text.
        /// </summary>
        public static string DecompressGzip(string compressed)
        {
            byte[] data = Convert.FromBase64String(compressed);
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, new UTF8Encoding(false)))
            {
                return reader.ReadToEnd();
            }
        }

        public static JToken DecompressResponse(string compressed)
        {
            return JToken.Parse(DecompressGzip(compressed));
        }

        /// <summary>
        /// json[key] as T. Gives defaultValue when json is not an object or the key is absent or
        /// null. A value that does not convert to T throws.
        /// </summary>
        public static T ParseProperty<T>(JToken json, string key, T defaultValue)
        {
            var obj = json as JObject;
            if (obj == null)
            {
                return defaultValue;
            }
            JToken value = obj[key];
            if (value == null || value.Type == JTokenType.Null)
            {
                return defaultValue;
            }
            return value.ToObject<T>();
        }

        /// <summary>
        /// Writes items the way the server takes arrays: one bracketed string, "[1,2,3]". With
        /// quote each item is written as \"item\", with the backslashes, because the string goes
        /// unescaped into the hand-built request JSON (Request.CreateRequestSignature), and the
        /// request hash drops the backslashes again.
        /// </summary>
        public static string StringArrayToString<T>(IEnumerable<T> items, bool quote = false)
        {
            var builder = new StringBuilder("[");
            if (items != null)
            {
                bool first = true;
                foreach (T item in items)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    string text = Convert.ToString(item, CultureInfo.InvariantCulture);
                    builder.Append(quote ? "\\\"" + text + "\\\"" : text);
                }
            }
            return builder.Append(']').ToString();
        }

        /// <summary>
        /// Reads back what StringArrayToString wrote, quoted or not: "[a,b]" and "[\"a\",\"b\"]"
        /// both give {a, b}. Empty pieces are skipped, as in ArrayConverter.
        /// </summary>
        public static List<string> ConvertStringToStringList(string s)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(s))
            {
                return list;
            }
            foreach (string piece in s.Split('[', ',', ']'))
            {
                string item = piece.Replace("\\\"", "\"").Trim().Trim('"');
                if (item.Length > 0)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        #endregion

        #region Files

        public static bool ExistsFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Makes the folder that is to hold the file at path; callers pass the file's path.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// A missing file is not an error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static byte[] ReadBinaryFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteBinaryFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Must be given the password the file was written with, or none for a plain file.
        /// </summary>
        public static string ReadTextFile(string path, string password = null)
        {
            if (string.IsNullOrEmpty(password))
            {
                return File.ReadAllText(path, Encoding.UTF8);
            }
            return Decrypt(File.ReadAllBytes(path), password);
        }

        /// <summary>
        /// Without a password (null or empty) the file is plain UTF-8 text; with one it is
        /// encrypted.
        /// </summary>
        public static void WriteTextFile(string path, string text, string password = null)
        {
            if (string.IsNullOrEmpty(password))
            {
                File.WriteAllText(path, text, new UTF8Encoding(false));
            }
            else
            {
                File.WriteAllBytes(path, Encrypt(text, password));
            }
        }

        public static T ReadJSONFile<T>(string path, string password = null)
        {
            return JsonConvert.DeserializeObject<T>(ReadTextFile(path, password), FileSettings);
        }

        public static void WriteJSONFile<T>(string path, T obj, string password = null)
        {
            WriteTextFile(path, JsonConvert.SerializeObject(obj, FileSettings), password);
        }

        private static byte[] Encrypt(string text, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(password, salt);
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);

                byte[] data = new byte[SaltSize + IvSize + cipher.Length];
                Buffer.BlockCopy(salt, 0, data, 0, SaltSize);
                Buffer.BlockCopy(aes.IV, 0, data, SaltSize, IvSize);
                Buffer.BlockCopy(cipher, 0, data, SaltSize + IvSize, cipher.Length);
                return data;
            }
        }

        /// <summary>
        /// A wrong password or a file that is not encrypted throws CryptographicException.
        /// </summary>
        private static string Decrypt(byte[] data, string password)
        {
            if (data.Length < SaltSize + IvSize)
            {
                throw new CryptographicException("Encrypted file is too short.");
            }
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(password, salt);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, SaltSize + IvSize, data.Length - SaltSize - IvSize), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, KeyIterations, HashAlgorithmName.SHA256, KeySize);
        }

        #endregion
    }
}
