// Stand-in for the vendor's user-area web service, which these machines cannot reach. It answers
// the posts of WebServiceFunctions ("key$value" pairs joined with "@") with <response>...</response>.
// Sign-in is a plain stand-in with its accounts in memory. Billing answers unpaid: only a test's
// own AddPurchase or AddSale call gives an account a purchase or a sale. The licence server always
// refuses, and so does the trial (demo sale), also on their SOAP 1.1 services. Bug reports are kept
// in BugReports. Replies other than sign-in and bug reports are packed with the server's private
// key below, whose public half is WebServiceFunctions.PublicKey.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Globals_Static;
using InstGlobal.UserAuth;
using InstUniPacker;
using SupportLib;

namespace UserAreaServer
{
    public class UserAreaServer : IDisposable
    {
        private const string PrivateKey =
            "<RSAKeyValue><Modulus>g0OWGYdoGQVTJo4UIfGX8u3tkQN1TsD5JjZRKBBxM3krE3f3CjxOC135DY5PysuGZwS8yLaDyF6sjaOPgyAzWb29R07pN3j3gOU0WHXTgi6ntWX0Zc/QeoX8tDfEypmqfPWqbMMGvm9dKtijckLO2NM0x4txW6jJmGTFrzfVFj9WD+GgUb9I7kniWtV27D/U1NfQqbzovWJoc/t+sbxGXKIv8JP71E4y5GKvBRJTpedi9XyziRyLswx2Yq15qBfs4TQXRJUX4J20p8/YheUqlDvzs6Ws5pYUXI8kjf7i2kppf+9T0zZ8TdEc8zHkyWnGDrmWx4+3q25Kj/YgT3UE3Q==</Modulus><Exponent>AQAB</Exponent><P>/Kn+If19zIa/8pSkM9zh6EP1lu8QziFbJl/QF1mKcrQwQ3WMoY+5++AAWdh3BYM8RPQ9eKhcJy9fdOSD2FwOzqYyQP9PX+LaI4vp1FFAanF9n8uz8/JToFw0LT5qsE+kmfW5OsrKB34iwwwjUCmxkV3jpjW95b5XXAnOz1rXqI0=</P><Q>hP9Cmgs1e/ShmSZOvk0xIQC2kfSw35yRPndDrmvPkObg86zedFNKNB7a5KiELz7ScJWzz9LCfcayPgBQYpnoYwTM8t2xopYzvwU76Bwyy4TgiDsDM5DrFUMmWNgvgwL3FDxxVu/ogdmaHVvIDB4YqQz0T4rqfNNhTXNX7Fe+AZE=</Q><DP>B4GZXjMkuJ3MOA24bx4BzB+wvSIvEqClD5fLG9Z6KXw27togKnCVquj1ubWXm59RfA7xgJMn4bYjlNpxHE1n1zXSymGLXyLjLikq8jbTvhXPEJ9Bol6xo1L57dor2z8Secx2C0wZAm355GeI6QnED7iFWdvA34FvIPndngVp4MU=</DP><DQ>e6h3PZFkdk9bnXEvz+Mn5d6q4gSYHCGQLntns5pMURdKW2cFIzV6DgIOVoKU/PS1Z7bZjEcTTSzc96cFFtixaLfC86HLkzeC/34XWFY3qGFw/1mXPW/mFEvuMLc5Xd/46ZjVbRb9oRY5JEj9NL8bALupwPeR1OQZWZEAVCC06vE=</DQ><InverseQ>cNGKbhS77RvxVkyhiBthJQfKTAuzHkd2zaSGvjFlUu/o7QuobBOWsdPk/hLDfH0s9I/eieImMsG4TD9IR5ynNRxP84qlqLYLX1CpdTFwMYYUf4QWcjZMRPSON1AVETJgwCU7EWCI1dDPOeG2GZmqHZ/nl0GZlO+T88qrsYRNaK8=</InverseQ><D>XkKsiQyZjk4qlec1QeLRsNt228nV9YXR5MTgppqYD9SVQFfHiQwhJzyGWlu1pPVeQKBASQn3vG1wEA5CQnFfLrR4NbrO8szlPyRY4KVMC5IhULw0MuB232VUQL5DjRGoQi/QAGZUc3BZQSlsxeJ/02hn4FucPawJiGvlIZxAYsZnvoMPK/14XQvHGO17VE0CqTcQNbXheg1vLr+gJe+x7HqEkNcBuLHjPpxyCgjoX8n7Tt1BNTz88vxIYhkdUqD6j0SPgJPwgvvea/QgVNWQScU6O6bVFq9pEwm0OhyNiCvLyV7f2ub2FAwYJhOydxLxHfAqyGBa1il9z5oqsBQcgQ==</D></RSAKeyValue>";

        private class Account
        {
            public User User;
            public readonly List<string> Purchases = new List<string>();
            public readonly List<SaleDescription> Sales = new List<SaleDescription>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Account> _accounts = new List<Account>();

        /// <summary>
        /// Each bug report received, in arrival order: the login as sent, and the message.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> BugReports = new List<KeyValuePair<string, string>>();

        public UserAreaServer(string address)
        {
            _listener.Prefixes.Add(address);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public void AddPurchase(string login, string product)
        {
            lock (_accounts)
                Find(login).Purchases.Add(product);
        }

        public void AddSale(string login, SaleDescription sale)
        {
            lock (_accounts)
                Find(login).Sales.Add(sale);
        }

        private Account Find(string login)
        {
            return _accounts.FirstOrDefault(a => a.User.Login == login || a.User.UserId + "@users.ralrovio.com" == login);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var reply = "ok";
            if (context.Request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var name = Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath);
                var soapAction = context.Request.Headers["SOAPAction"];
                if (soapAction != null)
                    reply = SoapAnswer(soapAction.Trim('"').Split('/').Last());
                else
                    lock (_accounts)
                        reply = "<response>" + SecurityElement.Escape(Answer(name, ReadFields(body))) + "</response>";
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Splits "key$value" pairs joined with "@"; a piece with no '$' is the rest of an e-mail
        /// address in the value before it.
        /// </summary>
        private static Dictionary<string, string> ReadFields(string body)
        {
            var fields = new Dictionary<string, string>();
            string key = null;
            foreach (var piece in body.Split('@'))
            {
                var split = piece.IndexOf('$');
                if (split < 0 && key != null)
                {
                    fields[key] += "@" + piece;
                    continue;
                }
                key = piece.Substring(0, split);
                fields[key] = piece.Substring(split + 1);
            }
            return fields;
        }

        private string Answer(string request, Dictionary<string, string> fields)
        {
            string login;
            fields.TryGetValue("UserLoginMail", out login);
            var account = Find(login ?? fields["UserLogin"]);
            switch (request)
            {
                case "RegisterDemoUser":
                    if (fields["UserHash"] != Utils.HashString(fields["UserLogin"] + fields["UserLocale"] + "CyneRex"))
                        return "error:" + PC.InvalidLoginOrPassword;
                    if (account != null)
                        return "error:" + PC.UserAlreadyExists;
                    account = new Account { User = new User { Login = fields["UserLogin"], UserId = (1000 + _accounts.Count).ToString(), Password = Guid.NewGuid().ToString("N") } };
                    _accounts.Add(account);
                    return $"user:{account.User.Login}:{account.User.UserId}:{account.User.Password}";
                case "IsUserExistsStandAlone":
                    return SignedIn(account, fields) ? $"user:{account.User.UserId}:{account.User.Login}" : "error:" + PC.NoSuchUser;
                case "ResolveUserLoginStandAlone":
                    return account != null ? "user:" + account.User.Login : "error:" + PC.NoSuchUser;
                case "ReportBug":
                    BugReports.Add(new KeyValuePair<string, string>(login, fields["BugMessage"]));
                    return "user";
            }

            var package = new RsaUniPacker(PrivateKey, new List<string>()).DecryptData(Convert.FromBase64String(fields["UserPublicKey"]));
            var packer = new RsaUniPacker(PrivateKey, new List<string> { package.SenderPublicKey });
            return Convert.ToBase64String(packer.EncryptData(PackedAnswer(request, SignedIn(account, fields) ? account : null)));
        }

        private static bool SignedIn(Account account, Dictionary<string, string> fields)
        {
            return account != null && account.User.PasswordHash == fields["UserPassword"];
        }

        private static string PackedAnswer(string request, Account account)
        {
            if (request == "GetSaleForUser")
                return SalesXml(account);
            if (account == null)
                return "error:" + PC.NoSuchUser;
            switch (request)
            {
                case "GetPurchasedProducts":
                    return string.Join("<br></br>", account.Purchases);
                case "DownloadLiscenseFiles":
                    return "user:" + PC.CannotActivateThisHardware;
                case "AddDemoSale":
                    return "error:" + PC.DemoExpired;
                default:
                    return "error:" + PC.CannotActivateThisHardware;
            }
        }

        /// <summary>
        /// The SOAP 1.1 services ActivateHardware (the licence server) and DemoService (the trial)
        /// always refuse.
        /// </summary>
        private static string SoapAnswer(string operation)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace tempuri = "http://tempuri.org/";
            var demoService = new[] { "RegisterUser", "RegisterUserExt", "PutUsage", "GetCaptcha", "PassCaptcha" };
            var result = operation == "PassCaptcha" ? "false" : "error:" + (demoService.Contains(operation) ? PC.DemoExpired : PC.CannotActivateThisHardware);
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(tempuri + (operation + "Response"),
                    new XElement(tempuri + (operation + "Result"), result)))).ToString();
        }

        private static string SalesXml(Account account)
        {
            const string date = "dd.MM.yyyy";
            if (account == null)
                return new XElement("user", new XAttribute("result", PC.NoSuchUser)).ToString();
            return new XElement("user", new XAttribute("result", "user:"),
                new XElement("products", account.Sales.Select(sale => new XElement("product",
                    new XElement("saleId", sale.Id),
                    new XElement("type", sale.ProductPackName),
                    new XElement("dateOfSale", sale.SaleDate.ToString(date)),
                    new XElement("hardwareLimit", sale.HardwareLimit),
                    new XElement("activateLimit", sale.ActivatedLimit),
                    new XElement("countOfAvailableRemovalsOfThisLicense", sale.CountOfAvailableRemovals),
                    new XElement("hardwares", sale.HardwareList.Select(h => new XElement("hardware",
                        new XAttribute("id", h.Id), new XAttribute("name", h.Name),
                        new XAttribute("usageDate", h.UsageDate.ToString(date)),
                        new XAttribute("isActivated", h.IsActivated)))))))).ToString();
        }
    }
}
