using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SupportLib.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThrough]
    public class ActivateHardwareSoapClient : ClientBase<ActivateHardwareSoap>, ActivateHardwareSoap
    {
        /// <summary>
        /// Create a ServiceClient using the endpoint corresponding to the first service endpoint.
        /// Contract must contain a single service endpoint, or an endpoint with a name in the .config file matching &lt;endpoint name="ActivateHardwareSoap" /&gt;.
        /// </summary>
        public ActivateHardwareSoapClient()
        {
        }

        /// <summary>
        /// Create a ServiceClient using the endpoint corresponding to the named endpoint.
        /// </summary>
        public ActivateHardwareSoapClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Create a ServiceClient using the endpoint corresponding to the named endpoint.
        /// </summary>
        public ActivateHardwareSoapClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Create a ServiceClient using the endpoint corresponding to the named endpoint.
        /// </summary>
        public ActivateHardwareSoapClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Create a ServiceClient using the endpoint corresponding to the named endpoint.
        /// </summary>
        public ActivateHardwareSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string AddHardware(string login, string pass, string saleid, string base64HardwareIdFile, string computerName, string authSeed)
        {
            return Channel.AddHardware(login, pass, saleid, base64HardwareIdFile, computerName, authSeed);
        }

        public string GetAnalytic(string productName, string locale)
        {
            return Channel.GetAnalytic(productName, locale);
        }

        public string GetPurchasedProducts(string login, string pass, string authSeed)
        {
            return Channel.GetPurchasedProducts(login, pass, authSeed);
        }

        public string KeepConnectionAlive(string login, string pass, string authSeed)
        {
            return Channel.KeepConnectionAlive(login, pass, authSeed);
        }

        public string GetPfKey(string login, string pass, string authSeed)
        {
            return Channel.GetPfKey(login, pass, authSeed);
        }

        public string SetHardwareActivateStatus(string login, string pass, string saleid, string licid, bool status, string authSeed)
        {
            return Channel.SetHardwareActivateStatus(login, pass, saleid, licid, status, authSeed);
        }

        public string GetHardwareID(string login, string password, string saleid, string base64HardwareIdFile, string authSeed)
        {
            return Channel.GetHardwareID(login, password, saleid, base64HardwareIdFile, authSeed);
        }

        public string AddDemoSale(string login, string password, string locale, string authSeed)
        {
            return Channel.AddDemoSale(login, password, locale, authSeed);
        }

        public string IsActivatedHardware(string login, string pass, string saleid, string licid, string authSeed)
        {
            return Channel.IsActivatedHardware(login, pass, saleid, licid, authSeed);
        }

        public string IsThisHardwareActive(string login, string pass, string auth)
        {
            return Channel.IsThisHardwareActive(login, pass, auth);
        }

        public string IsUserExists(string login, string password)
        {
            return Channel.IsUserExists(login, password);
        }

        public string GetSaleForUser(string login, string password, string productTypeID, string locale, string version, string supportLibVersion, string authSeed)
        {
            return Channel.GetSaleForUser(login, password, productTypeID, locale, version, supportLibVersion, authSeed);
        }

        public string RemoveHardware(string login, string password, string saleid, string licid, string authSeed)
        {
            return Channel.RemoveHardware(login, password, saleid, licid, authSeed);
        }

        public string DownloadLiscenseFiles(string login, string pass, string saleid, string licid, string authSeed)
        {
            return Channel.DownloadLiscenseFiles(login, pass, saleid, licid, authSeed);
        }
    }
}
