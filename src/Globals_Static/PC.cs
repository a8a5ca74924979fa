/*
 * Holds constant texts shared across the installer code: error texts the server may send, registry
 * key formats and value names for a product registration, log and error message prefixes, and the
 * FIPS algorithm policy key under the Windows Lsa registry branch. Every member is a compile-time
 * constant except DirectorySeparator, which depends on the running platform.
 */
using System.IO;

namespace Globals_Static
{
    /// <summary>
    /// Texts and names shared by the product installers: the server's error texts (lower case,
    /// without '/', '!' and '.', as ToErrCode compares them), registry layout and log texts.
    /// </summary>
    public static class PC
    {
        /// <summary>
        /// These texts are compared with server replies only after normalising, so a constant
        /// holding an upper-case letter or a '.', '!' or '/' would never match.
        /// </summary>
        public const string NoSuchUser = "no such user";
        public const string InvalidLoginOrPassword = "invalid login or password";
        public const string NoSuchProduct = "no such product";
        public const string ThisHardwareIsVirtualPc = "this hardware is a virtual pc";
        public const string CanNotDeleteHardware = "can not delete hardware";
        public const string DemoExpired = "demo expired";
        public const string UserAlreadyExists = "user already exists";
        public const string NoSuchHardwareForThisSale = "no such hardware for this sale";
        public const string InvalidHardwareFile = "invalid hardware file";
        public const string UntrustedIp = "untrusted ip";
        public const string CannotActivateThisHardware = "cannot activate this hardware";
        public const string BlockedIp = "blocked ip";

        public const string HashTestText = "SupportLib";
        public const string FipsErrorMarker = "FIPS";
        public const string FipsAlgorithmPolicyKey = @"System\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";
        public const string FipsEnabledValue = "Enabled";

        /// <summary>
        /// Fills four registry levels under Software: string.Format with "A", "B", "C", "D" gives
        /// Software\A\B\C\D. LocaleKeyFormat takes three arguments and OldProductKeyFormat takes
        /// two.
        /// </summary>
        public const string ProductKeyFormat = @"Software\{0}\{1}\{2}\{3}";
        public const string CheckingRegistrationLog = "Checking product registration '";
        public const string LogQuote = "'";
        public const string TypeIdValue = "TypeID";
        public const string BuildDateValue = "BuildDate";
        public const string BuildIdValue = "BuildId";
        public const string VersionValue = "Version";
        public const string LocaleValue = "Locale";
        public const string ManufacturerName = "CyneRex";
        public const string InstallDirValue = "InstallDir";
        public const string CollectedFilesKey = "CollectedFiles";
        /// <summary>
        /// This is a static readonly field rather than a const because Path.DirectorySeparatorChar
        /// is known only at run time: "\" on Windows and "/" on Unix.
        /// </summary>
        public static readonly string DirectorySeparator = Path.DirectorySeparatorChar.ToString();
        public const string DirectoryMarker = "Directory";
        public const string LocaleKeyFormat = @"Software\{0}\{1}\{2}";
        public const string OldProductKeyFormat = @"Software\{0}\{1}";
        /// <summary>
        /// Joins two parts with a backslash on every platform, unlike DirectorySeparator, which
        /// matches registry key paths.
        /// </summary>
        public const string PathJoinFormat = @"{0}\{1}";
        public const string ReadRegistrationError = "Error while reading product registration: ";
        public const string LastLicenseHelperStartValue = "LastLicenseHelperStart";
        public const string ReadLastStartError = "Error while reading the last license helper start: ";
        public const string WriteLastStartError = "Error while writing the last license helper start: ";
        public const string ReadingInstalledProductsLog = "Reading installed products of '";
        public const string SoftwareKeyPrefix = @"Software\";
    }

    public static class Err
    {
        /// <summary>
        /// Has one placeholder: string.Format(UnknownServerText, "x") gives "Unknown error text
        /// from the server: x".
        /// </summary>
        public const string UnknownServerText = "Unknown error text from the server: {0}";
    }
}
