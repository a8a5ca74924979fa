using InstGlobal;
using InstGlobal.UserAuth;
using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace SupportLib.DemoService
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName="DemoService.DemoServiceSoap")]
	public interface DemoServiceSoap
	{
		[OperationContract(Action="http://tempuri.org/RegisterUser", ReplyAction="*")]
		[XmlSerializerFormat(SupportFaults=true)]
		string RegisterUser(string email, string locale, string hash);

		[OperationContract(Action="http://tempuri.org/RegisterUserExt", ReplyAction="*")]
		[XmlSerializerFormat(SupportFaults=true)]
		string RegisterUserExt(string email, string locale, string hash);

		[OperationContract(Action="http://tempuri.org/PutUsage", ReplyAction="*")]
		[XmlSerializerFormat(SupportFaults=true)]
		string PutUsage(string email, string password, string authSeed);

		[OperationContract(Action="http://tempuri.org/GetCaptcha", ReplyAction="*")]
		[XmlSerializerFormat(SupportFaults=true)]
		string GetCaptcha(int width, int height, long time, string authSeed);

		[OperationContract(Action="http://tempuri.org/PassCaptcha", ReplyAction="*")]
		[XmlSerializerFormat(SupportFaults=true)]
		bool PassCaptcha(string guid, string loc, long time, string authSeed);
	}
}
