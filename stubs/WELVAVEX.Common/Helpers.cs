// Stand-in for the WELVAVEX.Common library (WELVAVEX.Common.Utilities.Helpers), which is not available:
// written from its callers here, with only the members they use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace WELVAVEX.Common.Utilities.Helpers
{
    /// <summary>
    ///     Facts about the running assembly.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        ///     The folder of the running assembly.
        /// </summary>
        public static string GetExecutingAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }

    /// <summary>
    ///     Reads and writes objects as XML files with XmlSerializer.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        ///     Reads a <typeparamref name="T"/> from an XML file; a file with another root throws InvalidOperationException.
        /// </summary>
        public static T ReadFromXmlFile<T>(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StreamReader reader = new StreamReader(filePath))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        ///     Writes an object to an XML file, replacing it unless <paramref name="append"/> is set.
        /// </summary>
        public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StreamWriter writer = new StreamWriter(filePath, append))
            {
                serializer.Serialize(writer, objectToWrite);
            }
        }
    }

    /// <summary>
    ///     File checksums and CSV export.
    /// </summary>
    public static class FileHelpers
    {
        /// <summary>
        ///     The MD5 hash of a file's bytes, as lower-case hex text.
        /// </summary>
        public static string CalculateFileMd5(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
            }
        }

        /// <summary>
        ///     Writes the items as CSV: a header of the property names, then one quoted row per item.
        /// </summary>
        public static void ExportAsCSV<T>(string fileName, IEnumerable<T> data)
        {
            PropertyInfo[] properties = typeof(T).GetProperties();

            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                writer.WriteLine(string.Join(",", properties.Select(p => p.Name)));

                foreach (T item in data)
                {
                    writer.WriteLine(string.Join(",", properties.Select(p => "\"" + Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture).Replace("\"", "\"\"") + "\"")));
                }
            }
        }
    }

    /// <summary>
    ///     AES encryption of short texts with the library's fixed key, as Base64 text.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] _key = Encoding.ASCII.GetBytes("WELVAVEX.Common.ScanWin.Key.2024");

        /// <summary>
        ///     Encrypts the text; the result is Base64 of the random IV followed by the cipher text.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);

                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        ///     Decrypts a text made by <see cref="EncryptString"/>; the empty string stays empty.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            byte[] data = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;

                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }

    /// <summary>
    ///     Helpers for writing classes.
    /// </summary>
    public static class ClassHelper
    {
        /// <summary>
        ///     A hash code combined from the values; nulls are allowed and strings are hashed ignoring case.
        /// </summary>
        public static int QuickHashCode(params object[] values)
        {
            HashCode hash = new HashCode();

            foreach (object value in values)
            {
                if (value is string text)
                {
                    hash.Add(text, StringComparer.InvariantCultureIgnoreCase);
                }
                else
                {
                    hash.Add(value);
                }
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>
    ///     Formatting and text extension methods.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        ///     The date and time in XML form (yyyy-MM-ddTHH:mm:ss).
        /// </summary>
        public static string ToXmlDateTimeString(this DateTime value)
        {
            return value.ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     The date and time in XML form, or null.
        /// </summary>
        public static string ToXmlDateTimeString(this DateTime? value)
        {
            return value?.ToXmlDateTimeString();
        }

        /// <summary>
        ///     The date in XML form (yyyy-MM-dd), or null.
        /// </summary>
        public static string ToXmlDateString(this DateTime? value)
        {
            return value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     "true" or "false".
        /// </summary>
        public static string ToXmlBooleanString(this bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        ///     "true" or "false", or null.
        /// </summary>
        public static string ToXmlBooleanString(this bool? value)
        {
            return value?.ToXmlBooleanString();
        }

        /// <summary>
        ///     The value's [Description], else its name.
        /// </summary>
        public static string EnumToDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());

            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        ///     The text without the characters outside printable ASCII.
        /// </summary>
        public static string RemoveExtendedCharacters(this string value)
        {
            return value == null ? null : new string(value.Where(c => c >= ' ' && c <= '~').ToArray());
        }

        /// <summary>
        ///     The text cut to at most <paramref name="maxLength"/> characters.
        /// </summary>
        public static string WithMaxLength(this string value, int maxLength)
        {
            return value != null && value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }
    }
}
