/*
 * Drives UserOperations and the shared UserAreaFunctions.Instance against an in-process
 * UserAreaServer. It covers registration, sign-in, login resolution, sales, licences and bug
 * reports. UserAreaFixture starts one server for all classes in the UserArea collection. Each test
 * registers a fresh user with a random login, so tests don't collide on that server.
 * UserOperations reports through callback delegates, which tests set before each call and read
 * right after it. NoServerTests covers initialization when no server answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstGlobal.UserAuth;
using InstInterface;
using Xunit;

namespace SupportLib.Tests
{
    public sealed class UserAreaFixture : IDisposable
    {
        public readonly UserAreaServer.UserAreaServer Server = new UserAreaServer.UserAreaServer("http://127.0.0.1:18089/");

        public UserAreaFixture()
        {
            // The localization is static, so it is set once for the collection and reset to null
            // on Dispose.
            UserAreaFunctions.UserAreaLocalization.Localization = "ru";
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
            UserAreaFunctions.UserAreaLocalization.Localization = null;
        }
    }

    [CollectionDefinition("UserArea")]
    public class UserAreaCollection : ICollectionFixture<UserAreaFixture>
    {
    }

    [Collection("UserArea")]
    public class UserAreaTests
    {
        private const string ProductName = "-704358932";
        private static readonly ProductDescription Product = new ProductDescription { TypeID = "7", Locale = "ru", Version = "1.0" };

        private readonly UserAreaServer.UserAreaServer _server;
        private readonly UserOperations _operations = new UserOperations();

        public UserAreaTests(UserAreaFixture fixture)
        {
            _server = fixture.Server;
            // xUnit builds a new instance per test, so each test gets a fresh, initialized
            // UserOperations.
            _operations.Init();
        }

        private ErrCode Register(User user)
        {
            var code = ErrCode.UnknownError;
            // The callback overwrites code, so UnknownError comes back only if RegisterDemoUser
            // never invokes it.
            _operations.GetUserDone = (u, c) => code = c;
            _operations.RegisterDemoUser(user, "ru");
            return code;
        }

        private User NewUser()
        {
            // Registration has to succeed, and it fills in the user's Password, which later
            // sign-ins reuse.
            var user = new User { Login = Guid.NewGuid().ToString("N") + "@example.com" };
            Assert.Equal(ErrCode.None, Register(user));
            return user;
        }

        private static SaleDescription NewSale(string id)
        {
            var sale = new SaleDescription { Id = id, ProductPackName = "Pack", SaleDate = new DateTime(2026, 4, 3), HardwareLimit = 2, ActivatedLimit = 1, CountOfAvailableRemovals = 1 };
            sale.HardwareList.Add(new HardwareDescription { Id = "hw1", Name = "office", UsageDate = new DateTime(2026, 5, 1), IsActivated = true });
            return sale;
        }

        [Fact]
        public void RegisterThenSignIn()
        {
            var user = NewUser();
            Assert.False(string.IsNullOrEmpty(user.Password));
            Assert.Equal(ErrCode.UserAlreadyExists, Register(new User { Login = user.Login }));

            User signedIn = null;
            var code = ErrCode.UnknownError;
            _operations.GetUserDone = (u, c) => { signedIn = u; code = c; };
            // On success the returned user carries a UserId, and its VisibleLogin is the
            // registered login.
            _operations.GetUser(new User { Login = user.Login, Password = user.Password });
            Assert.Equal(ErrCode.None, code);
            Assert.False(string.IsNullOrEmpty(signedIn.UserId));
            Assert.Equal(user.Login, signedIn.VisibleLogin);

            _operations.GetUser(new User { Login = user.Login, Password = "wrong" });
            // A wrong password yields NoSuchUser, not a separate error code.
            Assert.Equal(ErrCode.NoSuchUser, code);
            Assert.True(UserAreaFunctions.Instance.Initialized);
        }

        [Fact]
        public void ResolveUserLoginGivesTheVisibleLogin()
        {
            var user = NewUser();
            // GetUser fills in UserId, which is used to build the resolvable login. Resolving it
            // restores the registered login as VisibleLogin. An unknown login is refused and keeps
            // itself as VisibleLogin.
            _operations.GetUser(user);
            var resolved = new User { Login = user.UserId + "@users.ralrovio.com" };
            Assert.Equal(ErrCode.None, _operations.ResolveUserLogin(resolved));
            Assert.Equal(user.Login, resolved.VisibleLogin);

            var unknown = new User { Login = "nobody@example.com" };
            Assert.Equal(ErrCode.NoSuchUser, _operations.ResolveUserLogin(unknown));
            Assert.Equal("nobody@example.com", unknown.VisibleLogin);
        }

        [Fact]
        public void TheDemoSaleIsRefused()
        {
            var user = NewUser();
            bool? added = null;
            var code = ErrCode.None;
            _operations.AddDemoSaleDone = (u, r, c) => { added = r; code = c; };
            _operations.AddDemoSaleForUser(user, "ru", Product.TypeID);
            Assert.False(added);
            Assert.Equal(ErrCode.DemoExpired, code);
        }

        [Fact]
        public void CreateHardwareFileGivesTheGeneratorsFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var hidgen = Path.Combine(folder, "hidgen");
            // The hidgen file next to the test assembly is copied into a fresh folder. The result
            // should equal the Base64 of the hardware.dat that running it leaves there. A path
            // inside a missing folder gives an empty string.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hidgen"), hidgen);

            string result = null;
            _operations.CreateHardwareFileDone = r => result = r;
            _operations.CreateHardwareFile(hidgen);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "hardware.dat"))), result);

            _operations.CreateHardwareFile(Path.Combine(folder, "missing", "hidgen"));
            Assert.Equal(string.Empty, result);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AvailableSalesAreNoneUnpaidAndRefusedByTheLicenceServer()
        {
            var user = NewUser();
            // The list starts with a null entry, so Assert.Empty proves the callback replaced it.
            var sales = new System.Collections.Generic.List<SaleHardwareAccessibility> { null };
            var code = ErrCode.None;
            _operations.GetAvailableSalesDone = (l, c) => { sales = l; code = c; };

            // With no sale the answer is NoSuchProduct. Once the server holds a sale, the list
            // stays empty and the code becomes CannotActivateThisHardware.
            _operations.GetAvailableSales(user, Product, "aGlk");
            Assert.Empty(sales);
            Assert.Equal(ErrCode.NoSuchProduct, code);

            _server.AddSale(user.Login, NewSale("s1"));
            _operations.GetAvailableSales(user, Product, "aGlk");
            Assert.Empty(sales);
            Assert.Equal(ErrCode.CannotActivateThisHardware, code);
        }

        [Fact]
        public void LicencesAreRefused()
        {
            var user = NewUser();
            // DefineOperations plans the steps for new hardware in a full sale before GetLicenses
            // sends them. The server refuses, and the callback receives a null licence.
            var accessibility = new SaleHardwareAccessibility { User = user, Sale = NewSale("s2"), Hardware = new HardwareDescription { Id = "new", Base64FileContent = "aGlk" } };
            accessibility.DefineOperations();

            // license starts non-null, so Assert.Null proves the callback set it.
            License license = new License();
            var code = ErrCode.None;
            _operations.GetLicensesDone = (l, c) => { license = l; code = c; };
            _operations.GetLicenses(user, Product, accessibility);
            Assert.Null(license);
            Assert.Equal(ErrCode.CannotActivateThisHardware, code);
        }

        [Fact]
        public void TheProxifierKeyIsRefused()
        {
            var user = NewUser();
            string key = null;
            _operations.GetProxifierLicenseKeyDone = k => key = k;
            _operations.GetProxifierLicenseKey(user, NewSale("s3"));
            // A refused key arrives as text that starts with error: and carries the error text in
            // its second field.
            Assert.StartsWith("error:", key);
            Assert.Equal(ErrCode.CannotActivateThisHardware, key.Split(':')[1].ToErrCode());
        }

        [Fact]
        public void PurchasedProductsAreNoneUntilOneIsBought()
        {
            var user = NewUser();
            Assert.Empty(UserAreaFunctions.Instance.GetPurchasedProducts(user.Login, user.PasswordHash));

            _server.AddPurchase(user.Login, "Pack");
            Assert.Equal(new[] { "Pack" }, UserAreaFunctions.Instance.GetPurchasedProducts(user.Login, user.PasswordHash));
        }

        [Fact]
        public void SalesAreListedByProductNameAndById()
        {
            var user = NewUser();
            _server.AddSale(user.Login, NewSale("s4"));
            _server.AddSale(user.Login, NewSale("s5"));

            // Both sales come back in the order they were added, with dates, removal count and
            // hardware intact. GetSaleIdsForUser finds them by type, locale and version, while an
            // unknown product name throws.
            var sales = UserAreaFunctions.Instance.GetSalesForUser(user.Login, user.PasswordHash, ProductName);
            Assert.Equal(new[] { "s4", "s5" }, sales.ConvertAll(s => s.Id));
            Assert.Equal(new DateTime(2026, 4, 3), sales[0].SaleDate);
            Assert.Equal(1, sales[0].CountOfAvailableRemovals);
            var hardware = Assert.Single(sales[0].HardwareList);
            Assert.Equal("hw1", hardware.Id);
            Assert.Equal(new DateTime(2026, 5, 1), hardware.UsageDate);
            Assert.True(hardware.IsActivated);

            Assert.Equal(new[] { "s4", "s5" }, UserAreaFunctions.Instance.GetSaleIdsForUser(user.Login, user.PasswordHash, Product.TypeID, "ru", "1.0"));
            Assert.Throws<InvalidOperationException>(() => UserAreaFunctions.Instance.GetSalesForUser(user.Login, user.PasswordHash, "Unknown"));
        }

        [Fact]
        public void BugReportsReachTheServerWithTheLastLogin()
        {
            var user = NewUser();
            // The report is expected to carry the login of the last IsUserExists call. The random
            // message keeps it unique on the shared server.
            UserAreaFunctions.Instance.IsUserExists(user.Login, user.PasswordHash, out _, out _, out _);
            var message = "report " + Guid.NewGuid().ToString("N");
            UserAreaFunctions.Instance.ReportBug(message);
            Assert.Contains(new KeyValuePair<string, string>(user.Login, message), _server.BugReports);
        }
    }

    public class NoServerTests
    {
        [Fact]
        public void InitFindsNoServerOrNoLocalization()
        {
            var functions = new WebServiceFunctions();
            // Init with a known localization reports NoServerConnection when it cannot reach a
            // server. An unknown localization also leaves it uninitialized.
            functions.Init("ru");
            Assert.False(functions.Initialized);
            Assert.Equal(ErrCode.NoServerConnection, functions.Error);

            functions = new WebServiceFunctions();
            functions.Init("xx");
            Assert.False(functions.Initialized);
        }
    }
}
