/*
 * Wraps one web-service client in a shared, lazily created instance and turns its replies into
 * typed results plus an ErrCode. Most calls get back a colon-separated string: a first segment of
 * "user" marks success and the following segments carry the data, while any other first segment
 * puts an error name in the second segment, which ToErrCode converts. Sale lists arrive as XML
 * instead; the text is re-decoded, cut to start at its first '<', parsed with external resolution
 * turned off, and mapped into SaleDescription objects with their HardwareDescription lists. Most
 * calls store the login and password they were given, so that a later ReportBug can send them
 * along.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using InstInterface;

namespace SupportLib
{
    public partial class UserAreaFunctions
    {
        /// <summary>
        /// Static setting read only by the constructor. Instance creates a new client only when it
        /// has none or the cached one is not initialized, so a change here takes effect only when
        /// that happens.
        /// </summary>
        public static class UserAreaLocalization
        {
            public static string Localization { get; set; }
        }

        /// <summary>
        /// Cached object returned by Instance. It can be replaced, so a reference taken earlier may
        /// point to an older object.
        /// </summary>
        private static UserAreaFunctions ufunctions;

        private readonly WebServiceFunctions _functions;

        public string NameOfUsing
        {
            get { return _functions.NameOfUsing; }
            set { _functions.NameOfUsing = value; }
        }
        public bool NeedTraceRequests
        {
            get { return _functions.NeedTraceRequests; }
            set { _functions.NeedTraceRequests = value; }
        }
        /// <summary>
        /// False when the client is missing as well as when it reports itself not initialized, so
        /// Instance can use this to decide whether to rebuild.
        /// </summary>
        public bool Initialized { get { return _functions != null && _functions.Initialized; } }
        public ErrCode? Error { get { return _functions.Error; } }

        /// <summary>
        /// Builds a new object when none exists or the cached one failed to initialize, so each
        /// access after a failed Init tries again. Otherwise the same object is returned every
        /// time.
        /// </summary>
        public static UserAreaFunctions Instance {
            get { 
                if (ufunctions == null)
                {
                    ufunctions = new UserAreaFunctions(); 
                }
                else if (!ufunctions.Initialized)
                {
                    ufunctions = new UserAreaFunctions();
                }
                return ufunctions; 
            }
        }

        /// <summary>
        /// Maps product names to the parameter strings that SaleQuery.GetPurchases receives.
        /// GetSalesForUser uses this table to check that a product name is known. It has 16
        /// entries; the hardware table and _saleParams3 each have 15, and _saleParams2 has 16.
        /// Several names share one value.
        /// </summary>
        private readonly Dictionary<string, string> _saleParams9 = new Dictionary<string, string>
        {
            {StringDecoder.DecryptString(-704358932), StringDecoder.DecryptString(-704358926)},
            {StringDecoder.DecryptString(-704359040), StringDecoder.DecryptString(-704358997)},
            {StringDecoder.DecryptString(-704358983), StringDecoder.DecryptString(-704358997)},
            {StringDecoder.DecryptString(-704359104), StringDecoder.DecryptString(-704358997)},
            {StringDecoder.DecryptString(-704359081), StringDecoder.DecryptString(-704358997)},
            {StringDecoder.DecryptString(-704359041), StringDecoder.DecryptString(-704358997)},
            {StringDecoder.DecryptString(-704359154), StringDecoder.DecryptString(-704359149)},
            {StringDecoder.DecryptString(-704359135), StringDecoder.DecryptString(-704359114)},
            {StringDecoder.DecryptString(-704359228), StringDecoder.DecryptString(-704359114)},
            {StringDecoder.DecryptString(-704359190), StringDecoder.DecryptString(-704359178)},
            {StringDecoder.DecryptString(-704359292), StringDecoder.DecryptString(-704359255)},
            {StringDecoder.DecryptString(-704359257), StringDecoder.DecryptString(-704359255)},
            {StringDecoder.DecryptString(-704359359), StringDecoder.DecryptString(-704359337)},
            {StringDecoder.DecryptString(-704359323), StringDecoder.DecryptString(-704359411)},
            {StringDecoder.DecryptString(-704359397), StringDecoder.DecryptString(-704359411)},
            {StringDecoder.DecryptString(-704359368), StringDecoder.DecryptString(-704359114)}
        };

        /// <summary>
        /// Parameter table used for the "hardwareActivatedSaleIds" pass of GetPurchases. It has one
        /// entry fewer than _saleParams9.
        /// </summary>
        private readonly Dictionary<string, string> _hardwaresParams9 = new Dictionary<string, string>
        {
            {StringDecoder.DecryptString(-704358932), StringDecoder.DecryptString(-704356624)},
            {StringDecoder.DecryptString(-704358983), StringDecoder.DecryptString(-704356693)},
            {StringDecoder.DecryptString(-704359040), StringDecoder.DecryptString(-704356794)},
            {StringDecoder.DecryptString(-704359081), StringDecoder.DecryptString(-704356751)},
            {StringDecoder.DecryptString(-704359104), StringDecoder.DecryptString(-704356820)},
            {StringDecoder.DecryptString(-704359041), StringDecoder.DecryptString(-704356921)},
            {StringDecoder.DecryptString(-704359154), StringDecoder.DecryptString(-704356878)},
            {StringDecoder.DecryptString(-704359135), StringDecoder.DecryptString(-704356947)},
            {StringDecoder.DecryptString(-704359228), StringDecoder.DecryptString(-704357032)},
            {StringDecoder.DecryptString(-704359190), StringDecoder.DecryptString(-704357005)},
            {StringDecoder.DecryptString(-704359292), StringDecoder.DecryptString(-704357074)},
            {StringDecoder.DecryptString(-704359257), StringDecoder.DecryptString(-704357159)},
            {StringDecoder.DecryptString(-704359359), StringDecoder.DecryptString(-704357132)},
            {StringDecoder.DecryptString(-704359323), StringDecoder.DecryptString(-704357201)},
            {StringDecoder.DecryptString(-704359397), StringDecoder.DecryptString(-704357286)}
        };

        /// <summary>
        /// Parameter table used for the GetPurchases pass whose mode string is empty.
        /// </summary>
        private readonly Dictionary<string, string> _saleParams3 = new Dictionary<string, string>
        {
            {StringDecoder.DecryptString(-704358932), StringDecoder.DecryptString(-704357429)},
            {StringDecoder.DecryptString(-704359040), StringDecoder.DecryptString(-704357402)},
            {StringDecoder.DecryptString(-704358983), StringDecoder.DecryptString(-704357487)},
            {StringDecoder.DecryptString(-704359104), StringDecoder.DecryptString(-704357556)},
            {StringDecoder.DecryptString(-704359081), StringDecoder.DecryptString(-704357529)},
            {StringDecoder.DecryptString(-704359041), StringDecoder.DecryptString(-704357614)},
            {StringDecoder.DecryptString(-704359154), StringDecoder.DecryptString(-704357683)},
            {StringDecoder.DecryptString(-704359135), StringDecoder.DecryptString(-704357640)},
            {StringDecoder.DecryptString(-704359228), StringDecoder.DecryptString(-704357741)},
            {StringDecoder.DecryptString(-704359190), StringDecoder.DecryptString(-704357810)},
            {StringDecoder.DecryptString(-704359292), StringDecoder.DecryptString(-704357767)},
            {StringDecoder.DecryptString(-704359257), StringDecoder.DecryptString(-704357868)},
            {StringDecoder.DecryptString(-704359359), StringDecoder.DecryptString(-704357937)},
            {StringDecoder.DecryptString(-704359323), StringDecoder.DecryptString(-704357894)},
            {StringDecoder.DecryptString(-704359397), StringDecoder.DecryptString(-704357995)}
        };

        /// <summary>
        /// Parameter table used for the "all" pass of GetPurchases, which is the only pass run for
        /// the one product name handled separately.
        /// </summary>
        private readonly Dictionary<string, string> _saleParams2 = new Dictionary<string, string>
        {
            {StringDecoder.DecryptString(-704358932), StringDecoder.DecryptString(-704358080)},
            {StringDecoder.DecryptString(-704359040), StringDecoder.DecryptString(-704358021)},
            {StringDecoder.DecryptString(-704358983), StringDecoder.DecryptString(-704358122)},
            {StringDecoder.DecryptString(-704359104), StringDecoder.DecryptString(-704358207)},
            {StringDecoder.DecryptString(-704359081), StringDecoder.DecryptString(-704358148)},
            {StringDecoder.DecryptString(-704359041), StringDecoder.DecryptString(-704358249)},
            {StringDecoder.DecryptString(-704359154), StringDecoder.DecryptString(-704358334)},
            {StringDecoder.DecryptString(-704359135), StringDecoder.DecryptString(-704358275)},
            {StringDecoder.DecryptString(-704359228), StringDecoder.DecryptString(-704358360)},
            {StringDecoder.DecryptString(-704359190), StringDecoder.DecryptString(-704356413)},
            {StringDecoder.DecryptString(-704359292), StringDecoder.DecryptString(-704356354)},
            {StringDecoder.DecryptString(-704359257), StringDecoder.DecryptString(-704356439)},
            {StringDecoder.DecryptString(-704359359), StringDecoder.DecryptString(-704356540)},
            {StringDecoder.DecryptString(-704359323), StringDecoder.DecryptString(-704356481)},
            {StringDecoder.DecryptString(-704359397), StringDecoder.DecryptString(-704356566)},
            {StringDecoder.DecryptString(-704359368), StringDecoder.DecryptString(-704356667)}
        };

        /// <summary>
        /// Credentials from the most recent call that stores them. ReportBug sends them, and they
        /// stay null until such a call has run.
        /// </summary>
        private string login;
        private string password;


        /// <summary>
        /// Private so that objects are created only through Instance. Init gets the localization
        /// value that is current at creation time.
        /// </summary>
        private UserAreaFunctions()
        {
            _functions = new WebServiceFunctions();
            _functions.Init(UserAreaLocalization.Localization);
        }

        /// <summary>
        /// Blocks on the service task. A reply of "user:42:abc" gives userId "42", hiddenLogin
        /// "abc" and true. A success reply must have at least three segments, or reading split[2]
        /// throws. A reply such as "error:X" puts X through ToErrCode and returns false. A reply
        /// with no colon returns false and leaves errCode as None.
        /// </summary>
        public bool IsUserExists(string login, string password, out string userId, out string hiddenLogin, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;

            userId = null;
            hiddenLogin = null;
            
            var result = _functions.IsUserExists(login, password).Result;
            errCode = ErrCode.None;
            var split = result.Split(':');
            if (split.Length > 1)
            {
                if (split[0] == "user")
                {
                    userId = split[1];
                    hiddenLogin = split[2];
                    return true;
                }
                else
                {
                    errCode = split[1].ToErrCode();
                }
            }
            return false;
        }

        /// <summary>
        /// Same reply format as IsUserExists, but only the second segment is used: "user:name"
        /// returns "name". Failure returns null, and the error code is set only when the reply has
        /// a colon.
        /// </summary>
        public string ResolveUserLogin(string login, out ErrCode errCode)
        {
            var result = _functions.ResolveUserLogin(login).Result;
            errCode = ErrCode.None;
            var split = result.Split(':');
            if (split.Length > 1)
            {
                if (split[0] == "user")
                {
                    return split[1];
                }
                else
                {
                    errCode = split[1].ToErrCode();
                }
            }
            return null;
        }

        /// <summary>
        /// Success segments come in a different order here: "user:hidden:id:pw" gives hiddenLogin
        /// "hidden", userId "id" and returns "pw". On failure the result and both out values stay
        /// empty strings, not null.
        /// </summary>
        public string RegisterDemoUser(string login, string locale, string hash, out string userId, out string hiddenLogin, out ErrCode errCode)
        {
            var creatingResults = _functions.RegisterDemoUser(login, locale, hash).Result;
            errCode = ErrCode.None;
            string password = string.Empty;
            userId = string.Empty;
            hiddenLogin = string.Empty;
            var split = creatingResults.Split(':');
            if (split.Length > 1)
            {
                if (split[0] == "user")
                {
                    password = split[3];
                    userId = split[2];
                    hiddenLogin = split[1];
                }
                else
                {
                    errCode = split[1].ToErrCode();
                }
            }
            
            return password;
        }

        /// <summary>
        /// The service result is read directly, without awaiting a task. The reply is split on
        /// "&lt;br&gt;&lt;/br&gt;", and the first ';' field of each piece is kept, so
        /// "A;1&lt;br&gt;&lt;/br&gt;B;2" gives ["A", "B"]. Any exception is logged and null is
        /// returned instead of an empty list.
        /// </summary>
        public List<string> GetPurchasedProducts(String login, String password)
        {
            try
            {
                var productsList = new List<string>();
                var userProducts = _functions.GetPurchasedProducts(login, password).Split(new[] { "<br></br>" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var userProduct in userProducts)
                {
                    productsList.Add(userProduct.Split(';')[0]);
                }
                return productsList;
            }
            catch (Exception ex)
            {
                Logger.Write("Ошибка при получении списка продуктов для пользователя " + login, ex);
                return null;
            }
        }

        /// <summary>
        /// Works through a SaleQuery that collects results in its Sales list. An unknown product
        /// name throws instead of returning empty, because FirstOrDefault on the dictionary gives a
        /// default pair whose Value is null.
        /// </summary>
        public List<SaleDescription> GetSalesForUser(String login, String password, String productName)
        {
            var query = new SaleQuery
            {
                ProductName = productName,
                Owner = this,
                Login = login,
                Password = password,
                Sales = new List<SaleDescription>()
            };

            // Only the value is needed. The lookup serves both as the validity check and as the
            // ProductValue that GetPurchases reads.
            query.ProductValue = _saleParams9.FirstOrDefault(x => x.Key == productName).Value;
            if (query.ProductValue == null)
            {
                throw new InvalidOperationException("Ошибка при получении списка покупок. Неизвестный тип продукта " + productName);
            }
            else
            {
                // Every name except one gets three passes that fill the same Sales list. That one
                // name gets only the "all" pass.
                if (productName != "ZenvalorPoster")
                {
                    query.GetPurchases(_saleParams3, "");
                    query.GetPurchases(_saleParams2, "all");
                    query.GetPurchases(_hardwaresParams9, "hardwareActivatedSaleIds");
                }
                else
                {
                    query.GetPurchases(_saleParams2, "all");
                }
            }

            return query.Sales;
        }

        /// <summary>
        /// Unpacks the product's type id, locale and version and passes them to the full overload.
        /// </summary>
        public List<SaleDescription> GetSalesForUser(String login, string password, ProductDescription product, out ErrCode errCode)
        {
            return GetSalesForUser(login, password, product.TypeID, product.Locale, product.Version, out errCode);
        }
        /// <summary>
        /// Stores the credentials before anything can fail, so the ReportBug call in the catch
        /// block sends this user's login. It passes the executing assembly's version along with the
        /// query. It returns null with a specific code for a server error or for no products, and
        /// null with ErrorRequest for any exception while parsing.
        /// </summary>
        public List<SaleDescription> GetSalesForUser(String login, string password, string typeId, string locale, string version, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var productsList = new List<SaleDescription>();
            errCode = ErrCode.None;
            var libraryVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var saleXML = _functions.GetSaleForUser(login, password, typeId, locale, version, libraryVersion);
            try
            {
                // The reply is turned back into bytes with the system code page and read again as
                // UTF-8. This recovers UTF-8 text that was decoded with the wrong encoding.
                var bytes = Encoding.Default.GetBytes(saleXML);
                saleXML = Encoding.UTF8.GetString(bytes);
                // Anything before the first '<' is dropped, because LoadXml rejects leading
                // non-markup text. When the index is 0 or -1 the string is left unchanged.
                var startXMLIdx = saleXML.IndexOf('<');
                if (startXMLIdx > 0)
                {
                    saleXML = saleXML.Substring(startXMLIdx, saleXML.Length - startXMLIdx);
                }

                Logger.Write("Query GetSaleForUser: " + saleXML);
                
                var userSaleDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // reply.
                userSaleDoc.XmlResolver = null;
                userSaleDoc.LoadXml(saleXML);

                // The root element must be named user and carry a result attribute. Otherwise a
                // NullReferenceException sends control to the catch block.
                var userResult = userSaleDoc.SelectSingleNode("user").Attributes["result"].Value;

                // A result of "user:X" is reduced to "X" before conversion. Parsing continues only
                // when the code comes out as None.
                if (userResult.StartsWith("user:"))
                {
                    userResult = userResult.Replace("user:", string.Empty);
                }

                errCode = userResult.ToErrCode();
                if (errCode != ErrCode.None)
                {
                    return null;
                }

                var products = userSaleDoc.SelectNodes("user/products/product");
                if (products == null || products.Count == 0)
                {
                    errCode = ErrCode.NoSuchProduct;
                    return null;
                }
                
                // A fixed German culture is used, so the dates and usage dates in the reply are
                // read with the day before the month, whatever the machine's culture is.
                var culture = CultureInfo.CreateSpecificCulture("de-DE");
                foreach (XmlElement product in products)
                {
                    SaleDescription sale = new SaleDescription();
                    // Each of these child elements is required. A missing one, or a number that
                    // does not parse, fails the whole list with ErrorRequest rather than skipping
                    // the product.
                    sale.Id = product.SelectSingleNode("saleId").InnerText;
                    sale.ProductPackName = product.SelectSingleNode("type").InnerText;
                    sale.SaleDate = DateTime.Parse(product.SelectSingleNode("dateOfSale").InnerText, culture);
                    sale.HardwareLimit = int.Parse(product.SelectSingleNode("hardwareLimit").InnerText);
                    sale.ActivatedLimit = int.Parse(product.SelectSingleNode("activateLimit").InnerText);
                    sale.CountOfAvailableRemovals =
                        int.Parse(product.SelectSingleNode("countOfAvailableRemovalsOfThisLicense").InnerText);

                    // The hardwares element is optional. When it is present, each child is cast to
                    // XmlElement and must have id, name, usageDate and isActivated attributes.
                    var hardwares = product["hardwares"];
                    if (hardwares != null && hardwares.ChildNodes.Count > 0)
                        foreach (XmlElement hardware in hardwares.ChildNodes)
                        {
                            HardwareDescription description = new HardwareDescription();
                            description.Id = hardware.Attributes["id"].Value;
                            description.Name = hardware.Attributes["name"].Value;
                            description.UsageDate = DateTime.Parse(hardware.Attributes["usageDate"].Value, culture);
                            description.IsActivated = bool.Parse(hardware.Attributes["isActivated"].Value);
                            sale.HardwareList.Add(description);
                        }

                    productsList.Add(sale);
                }
                return productsList;
            }
            catch (Exception ex)
            {
                // Records the error in three places: the log, the returned code, and a bug report
                // sent through the service with the stored credentials.
                errCode = ErrCode.ErrorRequest;
                Logger.Write("Ошибка при получении списка продуктов для пользователя - " + ex.ToString(), ex);
                ReportBug("Ошибка при получении списка продуктов для пользователя - " + ex.Message + " , " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Uses the same request and text cleanup as the overload above, but checks no result code
        /// and has no try/catch, so parse errors reach the caller. Product elements without a
        /// saleId child are skipped. An empty list is returned when there are no products.
        /// </summary>
        public List<string> GetSaleIdsForUser(String login, string password, string productTypeId, string locale, string version)
        {
            var productIds = new List<string>();
            var libraryVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var saleXML = _functions.GetSaleForUser(login, password, productTypeId, locale, version, libraryVersion);

            var bytes = Encoding.Default.GetBytes(saleXML);
            saleXML = Encoding.UTF8.GetString(bytes);
            var startXMLIdx = saleXML.IndexOf('<');
            if (startXMLIdx > 0)
            {
                saleXML = saleXML.Substring(startXMLIdx, saleXML.Length - startXMLIdx);
            }

            var userSaleDoc = new XmlDocument();
            userSaleDoc.XmlResolver = null;
            userSaleDoc.LoadXml(saleXML);
            var products = userSaleDoc.SelectNodes("user/products/product");
            if (products == null)
                return productIds;

            foreach (var product in products)
            {
                var node = ((XmlElement)product).SelectSingleNode("saleId");
                if (node != null)
                    productIds.Add(node.InnerText);
            }
            return productIds;
        }

        /// <summary>
        /// A reply with no colon is reported as ErrorResponseFormat. "user:7" gives a description
        /// with Id "7" that also keeps the hardware file content sent. Any other prefix maps the
        /// second segment through ToErrCode.
        /// </summary>
        public HardwareDescription GetHardware(String login, string password, SaleDescription sale, string base64HardwareIdFile, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var result = _functions.GetHardwareId(login, password, sale.Id, base64HardwareIdFile, string.Empty).Result;
            errCode = ErrCode.None;
            var split = result.Split(':');
            if (split.Length == 1)
            {
                errCode = ErrCode.ErrorResponseFormat;
                return null;
            }
            if (split[0] == "user")
            {
                return new HardwareDescription { Id = split[1], Base64FileContent = base64HardwareIdFile };
            }

            errCode = split[1].ToErrCode();
            return null;
        }

        /// <summary>
        /// Same reply handling as GetHardware, except that the returned description holds only the
        /// id and not the file content.
        /// </summary>
        public HardwareDescription AddHardware(String login, String password, SaleDescription sale, string base64HardwareIdFile, String computerName, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var result = _functions.AddHardware(login, password, sale.Id, base64HardwareIdFile, computerName).Result;
            errCode = ErrCode.None;
            var split = result.Split(':');
            if(split.Length == 1)
            {
                errCode = ErrCode.ErrorResponseFormat;
                return null;
            }
            if (split[0] == "user")
            {
                return new HardwareDescription { Id = split[1] };
            }

            errCode = split[1].ToErrCode();
            return null;
        }

        /// <summary>
        /// Success here is the exact reply "user" with no colon, unlike the calls that return an
        /// id. An error reply without a colon returns false with errCode None.
        /// </summary>
        public bool RemoveHardware(String login, String password, SaleDescription sale, HardwareDescription hardware, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var result = _functions.RemoveHardware(login, password, sale.Id, hardware.Id).Result;
            errCode = ErrCode.None;
            if (result == "user")
            {
                return true;
            }
            var split = result.Split(':');
            if(split.Length > 1)
            {
                errCode = split[1].ToErrCode();
            }
            return false;
        }

        /// <summary>
        /// Sends the sale's NeedActivate flag together with the requested status. The reply is
        /// handled as in RemoveHardware.
        /// </summary>
        public bool SetHardwareActivateStatus(String login, String password, SaleDescription sale, HardwareDescription hardware, bool status, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var result = _functions.SetHardwareActivateStatus(login, password, sale.Id, hardware.Id, sale.NeedActivate, status).Result;
            errCode = ErrCode.None;
            if (result == "user")
            {
                return true;
            }
            var split = result.Split(':');
            if (split.Length > 1)
            {
                errCode = split[1].ToErrCode();
            }
            return false;
        }

        /// <summary>
        /// Any reply not starting with "user:" is taken to be the license file encoded as Base64.
        /// Text that is not valid Base64 throws FormatException to the caller. A "user:X" reply
        /// sets errCode from X and returns null.
        /// </summary>
        public License DownloadLiscenseFiles(String login, String password, String productVersion, SaleDescription sale, HardwareDescription hardware, out ErrCode errCode)
        {
            this.login = login;
            this.password = password;
            var result = _functions.DownloadLiscenseFiles(login, password, sale.Id, productVersion, hardware.Id).Result;
            errCode = ErrCode.None;
            if (!result.StartsWith("user:"))
            {
                return new License { Content = Convert.FromBase64String(result) };
            }
            var split = result.Split(':');
            if (split.Length > 1)
            {
                errCode = split[1].ToErrCode();
            }
            return null;
        }

        /// <summary>
        /// The given password is also stored for ReportBug. The reply is handled as in
        /// RemoveHardware.
        /// </summary>
        public bool AddDemoSale(String login, String pass, String locale, String productTypeId, out ErrCode errCode)
        {
            this.login = login;
            this.password = pass;
            var result = _functions.AddDemoSale(login, pass, locale, productTypeId).Result;
            errCode = ErrCode.None;
            if (result == "user")
            {
                return true;
            }
            var split = result.Split(':');
            if (split.Length > 1)
            {
                errCode = split[1].ToErrCode();
            }
            return false;
        }

        /// <summary>
        /// Returns the service result as it is, with no reply parsing and no error code.
        /// </summary>
        public String GetProxifierLicenseKey(String login, String pass, SaleDescription sale)
        {
            return _functions.GetProxifierLicenseKey(login, pass, sale).Result;
        }

        /// <summary>
        /// Sends the message with the last stored login and password, which may be null or may
        /// belong to an earlier call.
        /// </summary>
        public void ReportBug(string message)
        {
            _functions.ReportBug(login, password, message);
        }

        private sealed partial class SaleQuery
        {
            /// <summary>
            /// State shared by the GetPurchases passes. ProductValue is the looked-up value for
            /// ProductName, Sales collects results across passes, and Owner gives access to the
            /// outer object.
            /// </summary>
            public string ProductName;
            public UserAreaFunctions Owner;
            public string Login;
            public string Password;
            public string ProductValue;
            public List<SaleDescription> Sales;
        }
    }
}
