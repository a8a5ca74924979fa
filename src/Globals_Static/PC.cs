using System.IO;

namespace Globals_Static
{
    /// <summary>
    /// Texts and names shared by the product installers: the server's error texts (lower case,
    /// without '/', '!' and '.', as ToErrCode compares them), registry layout and log texts.
    /// </summary>
    public static class PC
    {
        public const string s1 = "no such user";
        public const string s2 = "invalid login or password";
        public const string s3 = "no such product";
        public const string s4 = "this hardware is a virtual pc";
        public const string s5 = "can not delete hardware";
        public const string s6 = "demo expired";
        public const string s7 = "user already exists";
        public const string s8 = "no such hardware for this sale";
        public const string s9 = "invalid hardware file";
        public const string s10 = "untrusted ip";
        public const string s11 = "cannot activate this hardware";
        public const string s12 = "blocked ip";

        public const string s13 = "SupportLib";
        public const string s14 = "FIPS";
        public const string s15 = @"System\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";
        public const string s16 = "Enabled";

        public const string s19 = @"Software\{0}\{1}\{2}\{3}";
        public const string s20 = "Checking product registration '";
        public const string s21 = "'";
        public const string s22 = "TypeID";
        public const string s23 = "BuildDate";
        public const string s24 = "BuildId";
        public const string s25 = "Version";
        public const string s26 = "Locale";
        public const string s27 = "CyneRex";
        public const string s28 = "InstallDir";
        public const string s29 = "CollectedFiles";
        public static readonly string s30 = Path.DirectorySeparatorChar.ToString();
        public const string s31 = "Directory";
        public const string s32 = @"Software\{0}\{1}\{2}";
        public const string s33 = @"Software\{0}\{1}";
        public const string s34 = @"{0}\{1}";
        public const string s35 = "Error while reading product registration: ";
        public const string s36 = "LastLicenseHelperStart";
        public const string s37 = "Error while reading the last license helper start: ";
        public const string s38 = "Error while writing the last license helper start: ";
        public const string s39 = "Reading installed products of '";
        public const string s40 = @"Software\";
    }

    public static class Err
    {
        public const string s1 = "Unknown error text from the server: {0}";
    }
}
