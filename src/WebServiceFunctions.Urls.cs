/*
 * Holds the client's endpoint constants: three base addresses, one relative page path per service
 * call, and the server's RSA public key. Only DirectUrl is computed.
 */
using System.Configuration;

namespace SupportLib
{
    public partial class WebServiceFunctions
    {
        private const string InstOrgRuUrl = "https://userarea.cynerex.example/";
        private const string ProxiOrgUrl = "https://userarea.proxi.cynerex.example/";
        private const string InstOrgCnUrl = "https://userarea.cn.cynerex.example/";

        /// <summary>
        /// The first server tried: the appSettings key "DirectUrl" of the caller's .config, else
        /// InstOrgRuUrl.
        /// </summary>
        private static string DirectUrl => ConfigurationManager.AppSettings["DirectUrl"] ?? InstOrgRuUrl;

        /// <summary>
        /// Each path is relative with no leading slash, so it fits after a base address ending in
        /// '/', as all three above do.
        /// </summary>
        private const string GetLicenseScriptVersion3 = "lk/GetLicenseScriptVersion3.aspx";
        private const string IsUserExistsStandAlone = "lk/IsUserExistsStandAlone.aspx";
        private const string ResolveUserLoginStandAlone = "lk/ResolveUserLoginStandAlone.aspx";
        private const string RegisterDemoUserUrl = "lk/RegisterDemoUser.aspx";
        private const string GetPurchasedProductsUrl = "lk/GetPurchasedProducts.aspx";
        private const string GetSaleForUserUrl = "lk/GetSaleForUser.aspx";
        private const string AddHardwareUrl = "lk/AddHardware.aspx";
        private const string GetHardwareIdUrl = "lk/GetHardwareId.aspx";
        private const string RemoveHardwareUrl = "lk/RemoveHardware.aspx";
        private const string SetHardwareActiveStatusUrl = "lk/SetHardwareActiveStatus.aspx";
        private const string DownloadLiscenseFilesUrl = "lk/DownloadLiscenseFiles.aspx";
        private const string AddDemoSaleUrl = "lk/AddDemoSale.aspx";
        private const string GetProxifierLicenseKeyUrl = "lk/GetProxifierLicenseKey.aspx";
        private const string ReportBugUrl = "lk/ReportBug.aspx";

        /// <summary>
        /// The server's RSA public key; replies must be signed with its private half.
        /// </summary>
        private const string PublicKey =
            "<RSAKeyValue><Modulus>g0OWGYdoGQVTJo4UIfGX8u3tkQN1TsD5JjZRKBBxM3krE3f3CjxOC135DY5PysuGZwS8yLaDyF6sjaOPgyAzWb29R07pN3j3gOU0WHXTgi6ntWX0Zc/QeoX8tDfEypmqfPWqbMMGvm9dKtijckLO2NM0x4txW6jJmGTFrzfVFj9WD+GgUb9I7kniWtV27D/U1NfQqbzovWJoc/t+sbxGXKIv8JP71E4y5GKvBRJTpedi9XyziRyLswx2Yq15qBfs4TQXRJUX4J20p8/YheUqlDvzs6Ws5pYUXI8kjf7i2kppf+9T0zZ8TdEc8zHkyWnGDrmWx4+3q25Kj/YgT3UE3Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
