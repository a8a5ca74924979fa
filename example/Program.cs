using System;
using System.IO;
using InstGlobal.UserAuth;
using InstInterface;
using SupportLib;

namespace Example
{
    /// <summary>
    /// Registers a demo account for the login given, signs in, makes the hardware id file, then asks
    /// for the sales usable on this hardware and for a demo sale, printing each callback's result.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            UserAreaFunctions.UserAreaLocalization.Localization = "ru";
            var operations = new UserOperations();
            operations.Init();
            var user = new User { Login = args[0] };
            var product = new ProductDescription { TypeID = "1", Locale = "ru", Version = "1.0" };
            string hardwareFile = null;
            var userCode = ErrCode.UnknownError;

            operations.GetUserDone = (u, code) => { userCode = code; Console.WriteLine($"User {u.Login} ({u.UserId}): {Utils.ToMessage(code)}"); };
            operations.CreateHardwareFileDone = file => { hardwareFile = file; Console.WriteLine($"Hardware id file: {file.Length} Base64 characters"); };
            operations.GetAvailableSalesDone = (sales, code) => Console.WriteLine($"Sales usable on this hardware: {sales.Count}, {Utils.ToMessage(code)}");
            operations.AddDemoSaleDone = (u, added, code) => Console.WriteLine($"Demo sale added: {added}, {Utils.ToMessage(code)}");

            operations.RegisterDemoUser(user, product.Locale);
            if (userCode != ErrCode.None)
                return;
            operations.GetUser(user);
            operations.CreateHardwareFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hidgen"));
            operations.GetAvailableSales(user, product, hardwareFile);
            operations.AddDemoSaleForUser(user, product.Locale, product.TypeID);
        }
    }
}
