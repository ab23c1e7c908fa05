/*
 * Reads required application settings and converts them to a full directory path, an int or a
 * bool. Whenever a setting is absent, empty or cannot be converted, it raises
 * ConfigurationErrorsException naming the key and the value.
 */
namespace Welnevel.Ted.Editor.Helpers
{
    using System;
    using System.Configuration;
    using System.IO;

    public sealed class ConfigurationHelper
    {
        #region Class methods

        public static string GetString(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            // A missing key and an empty value are treated alike, so every typed getter below also
            // fails on both.
            if (string.IsNullOrEmpty(value))
            {
                throw new ConfigurationErrorsException($"Hodnota '{key}' nebyla nalezena v konfiguraci!");
            }
            return value;
        }

        public static string GetDirectoryPath(string key)
        {
            var directoryPath = GetString(key);
            try
            {
                // A relative path is resolved against the current working directory; the directory
                // need not exist, only the path text must be valid.
                return new DirectoryInfo(directoryPath).FullName;
            }
            catch (Exception)
            {
                throw new ConfigurationErrorsException(
                    $"Hodnota '{directoryPath}' u klíče '{key}' v konfiguraci není platnou cestou!");
            }
        }

        public static int GetInt(string key)
        {
            var value = GetString(key);
            int intValue;
            var canBeConverted = int.TryParse(value, out intValue);
            if (!canBeConverted)
            {
                throw new ConfigurationErrorsException(
                    $"Hodnota z konfigurace '{key}' musí být celé číslo, avšak nabývá hodnoty '{value}'!");
            }
            return intValue;
        }

        public static bool GetBool(string key)
        {
            var value = GetString(key);
            bool boolValue;
            // bool.TryParse ignores case and surrounding white space, so 'True' or ' false ' are
            // accepted.
            var canBeConverted = bool.TryParse(value, out boolValue);
            if (!canBeConverted)
            {
                throw new ConfigurationErrorsException(
                    $"Hodnota z konfigurace '{key}' musí být 'true' nebo 'false', avšak nabývá hodnoty '{value}'!");
            }
            return boolValue;
        }
        #endregion
    }
}
