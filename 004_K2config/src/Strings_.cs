using System.Globalization;

namespace K2config
{
    /// <summary>
    /// Stands where an obfuscator's string table stood (DataFlashStatisticsDetailsForm asks it for its
    /// resource keys, names and size format by number). Its texts are not decoded: each number is
    /// given back as its own text, so the form's resources find no entries and its code alone sets it.
    /// </summary>
    internal static class Strings_
    {
        public static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
