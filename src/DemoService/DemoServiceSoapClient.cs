using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SupportLib.DemoService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThrough]
    public class DemoServiceSoapClient : ClientBase<DemoServiceSoap>, DemoServiceSoap
    {
        public DemoServiceSoapClient()
        {
        }

        public DemoServiceSoapClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public DemoServiceSoapClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public DemoServiceSoapClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public DemoServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string RegisterUser(string email, string locale, string hash)
        {
            return Channel.RegisterUser(email, locale, hash);
        }

        public string RegisterUserExt(string email, string locale, string hash)
        {
            return Channel.RegisterUserExt(email, locale, hash);
        }

        public string PutUsage(string email, string password, string authSeed)
        {
            return Channel.PutUsage(email, password, authSeed);
        }

        public string GetCaptcha(int width, int height, long time, string authSeed)
        {
            return Channel.GetCaptcha(width, height, time, authSeed);
        }

        public bool PassCaptcha(string guid, string loc, long time, string authSeed)
        {
            return Channel.PassCaptcha(guid, loc, time, authSeed);
        }
    }
}
