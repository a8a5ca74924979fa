/*
 * Connects to a licensing web service and runs account, sale, hardware and license-file requests
 * against it. Init turns the localization into an ordered queue of candidate base URLs and probes
 * them until one answers 200. It then binds a single HttpClient to that URL and builds an RSA
 * packer from a freshly generated client key and the server public key. Each request method packs
 * fields into a dictionary, posts it through HttpPostAsync and reads the root "response" element
 * of the XML reply. Most methods also treat "0x…" text as a service error code, and otherwise
 * Base64-decode, decrypt and signature-check the payload. Failures become message strings instead
 * of exceptions, so request methods called before a successful Init fall into their general catch.
 */
using InstInterface;
using InstUniPacker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;

namespace SupportLib {
    public partial class WebServiceFunctions {

        /// <summary>
        /// Candidate base URLs, appended after the direct URL and the locale's preferred URL.
        /// FindNegotiatedUrl skips InstOrgCnUrl from this list, so that URL is queued only for the
        /// Cn localization.
        /// </summary>
        private readonly List<string> _urlsTemplates = new List<string>() {InstOrgRuUrl, ProxiOrgUrl, InstOrgCnUrl};

        /// <summary>
        /// Set by Init. A None value makes Init throw, so None is never left behind by a successful
        /// Init.
        /// </summary>
        private LocalizationType              _rLocalization;
        /// <summary>
        /// Base URL chosen by Init, or null when no candidate answered. The setter is public, but
        /// _httpClient keeps the BaseAddress it was built with, so changing this later does not
        /// redirect requests.
        /// </summary>
        private string                        _rAvailableUrl;
        /// <summary>
        /// Set only to NoServerConnection, and only when Init finds no server. Nothing here resets
        /// it, so a later successful Init leaves the old value in place.
        /// </summary>
        private ErrCode?                      _rErrorCode;
        private Dictionary<string, long>      _rServersPings;
        /// <summary>
        /// True only when Init runs to its last step. Any exception inside Init sets it back to
        /// false.
        /// </summary>
        private bool _rInitialized;

        /// <summary>
        /// Inserted into Init's "no server found" log line to name the caller.
        /// </summary>
        public string NameOfUsing;

        public LocalizationType Localization => _rLocalization;
        public string AvailableUrl {
            get => _rAvailableUrl;
            set => _rAvailableUrl = value;
        }
        public ErrCode? Error => _rErrorCode;
        public Dictionary<string, long> ServersPings => _rServersPings;
        public bool Initialized => _rInitialized;

        /// <summary>
        /// Holds the client key and the list of server public keys. It encrypts the UserPublicKey
        /// field of outgoing requests and decrypts and verifies signed replies. It is null until
        /// Init succeeds.
        /// </summary>
        private RsaUniPacker    _rsaUniPacker;
        /// <summary>
        /// Built by Init with the chosen BaseAddress, so the endpoint constants passed to
        /// HttpPostAsync resolve relative to that server.
        /// </summary>
        private HttpClient      _httpClient;

        /// <summary>
        /// Инициализация объекта работы с сервисом.
        /// </summary>
        /// <param name="localization">Локализация. Определяет начальный поиск среди доменов компаний</param>
        public void Init (string localization) {
            // Every failure in the steps below is caught and logged, leaving Initialized false.
            // Callers must check Initialized instead of expecting an exception.
            try
            {

                // The match ignores case, so "RU", "ru" and "Ru" all give Ru. Any other text gives
                // None, and a null string throws inside GetLocalizationType, which also lands in
                // the catch.
                _rLocalization = GetLocalizationType(localization);
                if (Localization == LocalizationType.None)
                {
                    throw new Exception(StringResources.LocalizationParseError);
                }

                // Worked example for Ru: the queue becomes DirectUrl, InstOrgRuUrl, ProxiOrgUrl.
                // InstOrgRuUrl is not queued twice, and InstOrgCnUrl is skipped. For Cn, the queue
                // becomes DirectUrl, InstOrgCnUrl, InstOrgRuUrl, ProxiOrgUrl.
                var negotiatedUrls = FindNegotiatedUrl(Localization, _urlsTemplates);
                // Probes the candidates in queue order and keeps the first that returns 200. With
                // a 20 s probe timeout, four unreachable candidates can keep Init waiting about 80
                // s before it gives up.
                AvailableUrl = HttpGetAvailableUrl(negotiatedUrls);
                if (String.IsNullOrEmpty(AvailableUrl))
                {
                    _rErrorCode = ErrCode.NoServerConnection;
                    Logger.WriteE($"При старте {NameOfUsing} не найден сервер с которым можно связаться{Environment.NewLine}Может не работать интернет или же используется Zapret");
                    // The message was already logged on the line above. This throw only jumps to
                    // the shared catch so that _rInitialized is cleared.
                    throw new Exception();
                }

                // The 90 000 ms (90 s) timeout applies to every request sent through this client,
                // including the synchronous ones that block on .Result.
                _httpClient = new HttpClient
                    { BaseAddress = new Uri(AvailableUrl), Timeout = TimeSpan.FromMilliseconds(90000) };

                // GenKeysPair returns a single string whose parts are separated by the
                // "<RsaKeyNode>" marker. The first part is handed to the packer as the client's
                // own key.
                var keyPair = new RsaUniPacker().GenKeysPair().Split(new [] {"<RsaKeyNode>"},
                    StringSplitOptions.None);
                // The packer takes a list of server keys. Here it holds only PublicKey, so replies
                // must be signed with the matching key to pass the IsSigned check.
                var publicServerKeyList = new List<string> {PublicKey};
                _rsaUniPacker = new RsaUniPacker(keyPair[0], publicServerKeyList);
                // Set last, so Initialized is true only when both _httpClient and _rsaUniPacker
                // exist.
                _rInitialized = true;
            }
            catch (Exception e)
            {
                // The message always names InstOrgRuUrl and InstOrgCnUrl, whatever URLs were
                // actually tried.
                Logger.Write($"Ошибка инициализации объекта для работы с ресурсом {InstOrgRuUrl} и {InstOrgCnUrl}", e);
                _rInitialized = false;
            }
        }

        /// <summary>
        /// Sends an ICMP echo to the URL's host, ignoring the scheme, port and path. It returns the
        /// round-trip time in milliseconds. Any failure returns long.MaxValue, so an unreachable
        /// host compares as the slowest.
        /// </summary>
        private long PingUrl (string negotiatedUrl) {
            try
            {
                var uriAddress = new Uri(negotiatedUrl);
                var pingSender = new Ping();
                var reply = pingSender.Send(uriAddress.Host);
                // A reply that exists but is not Success, such as a timeout, is treated the same
                // as an exception.
                return reply == null || reply.Status != IPStatus.Success ? long.MaxValue : reply.RoundtripTime;
            }
            catch (Exception e)
            {
                Logger.Write($"Ошибка при пинге сервера: {negotiatedUrl}", e);
                return long.MaxValue;
            }
        }

        /// <summary>
        /// Maps only the three codes "ru", "en" and "cn" after lower-casing. A region-qualified
        /// value such as "ru-RU" falls through to None.
        /// </summary>
        private static LocalizationType GetLocalizationType (string localization) {
            switch (localization.ToLower()) {
                case "ru": return LocalizationType.Ru;
                case "en": return LocalizationType.En;
                case "cn": return LocalizationType.Cn;
            }
            return LocalizationType.None;
        }

        /// <summary>
        /// Builds the probe order. DirectUrl comes first, then the URL preferred for the locale,
        /// then the remaining templates in list order. Each Contains check keeps a URL from
        /// appearing twice if constants coincide.
        /// </summary>
        private static Queue<string> FindNegotiatedUrl (LocalizationType localizationType, List<string> urlsTemplates) {
            var queue = new Queue<string>();
            // Always probed first, whatever the localization.
            queue.Enqueue(DirectUrl);

            // LocalizationType.None adds nothing here, so only DirectUrl and the non-Cn templates
            // get queued.
            switch (localizationType)
            {
                case LocalizationType.Ru:
                    if (!queue.Contains(InstOrgRuUrl))
                        queue.Enqueue(InstOrgRuUrl);
                    break;
                case LocalizationType.En:
                    if (!queue.Contains(ProxiOrgUrl))
                        queue.Enqueue(ProxiOrgUrl);
                    break;
                case LocalizationType.Cn:
                    if (!queue.Contains(InstOrgCnUrl))
                        queue.Enqueue(InstOrgCnUrl);
                    break;
            }

            // Appends the remaining templates in their list order. URLs already queued and
            // InstOrgCnUrl are skipped, so for Ru or En the queue holds three entries.
            foreach (var s in urlsTemplates)
            {
                if (s.Equals(InstOrgCnUrl))
                    continue;
                if (queue.Contains(s))
                    continue;
                queue.Enqueue(s);
            }
            return queue;
        }

        /// <summary>
        /// Отправляет GET запрос, пытается получить код ответа сервера 200
        /// </summary>
        /// <returns>Действующий url если сервер найден, null если не найден</returns>
        private static string HttpGetAvailableUrl (Queue<string> negotiatedUrl) {
            // Dequeues as it goes, so a queue that finds no server comes back empty to the caller.
            while (negotiatedUrl.Count > 0)
            {
                var url = negotiatedUrl.Dequeue();
                try
                {
                    // The probe path GetLicenseScriptVersion3 is appended directly to the base URL
                    // with no separator added.
                    var webRequest = (HttpWebRequest)WebRequest.Create($"{url}{GetLicenseScriptVersion3}");
                    webRequest.KeepAlive = false;
                    // The 20 s limit applies to each candidate separately. KeepAlive is off, so
                    // each probe uses its own connection.
                    webRequest.Timeout = 20000;
                    // HttpWebRequest throws WebException for 4xx and 5xx responses, so those go to
                    // the catch. The status check below only rejects other non-200 codes that do
                    // not throw.
                    var response = (HttpWebResponse)webRequest.GetResponse();
                    response.Close();
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(response.StatusCode.ToString());
                    }
                    return url;
                }
                catch (Exception e)
                {
                    // A failure is logged with the URL, and the loop moves on to the next
                    // candidate.
                    Logger.Write($"Ошибка при инициализации сервера по адресу: {url}{Environment.NewLine}" +
                                        $"Exception: {e}", e);
                }
            }
            // Init reads null as "no server reachable".
            return null;
        }

        /// <summary>
        /// Serializes each pair as key$value and joins the pairs with "@". For example,
        /// {UserLoginMail: a, SaleId: 7} becomes "UserLoginMail$a@SaleId$7". The method returns
        /// (IsSuccessStatusCode, body text).
        /// </summary>
        private async Task<Tuple<bool, string>> HttpPostAsync(string url, Dictionary<string, string> data) {
            var dataPost = data.Select(it => $"{it.Key}${it.Value}").ToList();
            // Content, request and response are all disposed when the block exits, after the body
            // has been read into a string.
            using (var content = new StringContent(string.Join("@", dataPost), Encoding.UTF8, "multipart/form-data"))
            using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
            using (var response = await _httpClient.SendAsync(request))
            {
                TraceRequests($"Status code: {response.StatusCode}");
                // Item1 is true only for 2xx replies.
                var returnValue = response.IsSuccessStatusCode;
                // A 403 is the only status that throws. Every caller catches
                // AuthenticationException separately and returns AuthenticationServerError. Any
                // other non-2xx returns (false, body), so the server's error text reaches the
                // caller.
                if(response.StatusCode == HttpStatusCode.Forbidden)
                    throw new AuthenticationException("Forbidden. Invalid client credentials");
                // The body is read whether or not the status was a success.
                var responseString = await response.Content.ReadAsStringAsync();
                return new Tuple<bool, string>(returnValue, responseString);
            }
        }
        
        /// <summary>
        /// Проверяет, существует ли пользователь. Если существует, возвращает его логин.
        /// </summary>
        public async Task<string> IsUserExists(string login, string password) {
            // Returns the inner text of the reply's "response" element as it stands. No
            // UserPublicKey field is sent and nothing is decrypted, so the reply is plain text.
            try
            {
                TraceRequests("IsUserExists (+)");
                TraceRequests($"login: {login}");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                };
                var httpResponse = await HttpPostAsync(IsUserExistsStandAlone, data);
                // On a non-2xx reply, the raw response body is returned to the caller in place of
                // a result.
                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                // LoadXml throws on a body that is not well-formed XML. That exception lands in
                // the general catch and returns UnknownError.
                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);

                // The XmlDocument indexer returns the first child element named "response", so the
                // document's root element must have that name or the result is null.
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                TraceRequests($"Ответ сервера: {responseNode.InnerText}");
                return responseNode.InnerText;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("IsUserExists (-)");
            }
        }

        /// <summary>
        /// Проверяет, существует ли пользователь. Если существует, возвращает его логин.
        /// </summary>
        public async Task<string> ResolveUserLogin(string login) {
            // Same flow as IsUserExists, without a password. The request also carries an encrypted
            // seed in the UserPublicKey field.
            try
            {
                TraceRequests("ResolveUserLogin (+)");
                TraceRequests($"login: {login}");
                // Tick count and working-set size joined by ":". The string varies from call to
                // call and is only ever sent encrypted.
                var authSeed = $"{Environment.TickCount}:{Environment.WorkingSet}";
                var httpResponse = await  HttpPostAsync(ResolveUserLoginStandAlone, new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (authSeed)) }
                });

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);

                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                TraceRequests($"Ответ сервера: {responseNode.InnerText}");
                return responseNode.InnerText;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("ResolveUserLogin (-)");
            }
        }

        /// <summary>
        /// Отправляет запрос на регистрацию учетной записи для demo версии.
        /// </summary>
        /// <param name="locale">Формат ="ru:ru-RU"</param>
        /// <param name="hash">Хеш от логина сделанный алгоритмом SHA-512</param>
        public async Task<string> RegisterDemoUser(string login, string locale, string hash) {
            // Sends login, locale and hash with no password or encrypted field, and returns the
            // plain text of the "response" element.
            try
            {
                // Trace markers use the name RegisterLogin, so log searches must use that name,
                // not the method name.
                TraceRequests("RegisterLogin (+)");
                TraceRequests($"login: {login} locale: {locale} hash: {hash}");
                var response = await HttpPostAsync(RegisterDemoUserUrl, new Dictionary<string, string> {
                    { "UserLogin", login },
                    { "UserLocale", locale },
                    { "UserHash", hash }
                });
                if (!response.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {response.Item2}");
                    return response.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(response.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                TraceRequests($"Ответ сервера: {responseNode.InnerText}");
                return responseNode.InnerText;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                // Only an exception whose message contains "(404) Not Found" maps to InvalidLogin.
                // Every other exception returns UnknownError.
                if (!string.IsNullOrEmpty(e.Message) && e.Message.Contains("(404) Not Found"))
                    return StringResources.InvalidLogin;
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("RegisterLogin (-)");
            }
        }

        /// <summary>
        /// Получает список приобретенных ключей для пользователя. Пароль должен быть хеширован функцией SHA512, а потом закодирован в Base64.
        /// </summary>
        public string GetPurchasedProducts (string login, string password) {
            // Synchronous variant: it blocks the calling thread on HttpPostAsync. The reply is a
            // signed, encrypted payload that is returned decrypted.
            try
            {
                TraceRequests("GetPurchasedProducts (+)");
                TraceRequests($"login: {login}");
                Tuple<bool, string> httpResponse;
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                // .Result wraps a failure in AggregateException. A 403 therefore does not match
                // the AuthenticationException clause and ends in the general catch with
                // UnknownError, unlike the methods that use await.
                httpResponse = HttpPostAsync(GetPurchasedProductsUrl, data).Result;

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                // Text beginning with "0x" is a service error code. It is returned to the caller
                // unchanged, without attempting Base64 decoding.
                if (CheckWebServiceError(responseNode.InnerText, "GetPurchasedProductErrorLog.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                // Anything else must be Base64. Invalid Base64 throws FormatException, which is
                // caught below as UnknownError.
                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                // Both a clean decryption and a valid signature are required. The ServerKeyError
                // text appears only in the log, because the catch returns UnknownError.
                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) Product: {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("GetPurchasedProducts (-)");
            }
        }

        /// <summary>
        /// Получает предложения о продаже для пользователя на предоставленный продукт. Лицензия может
        /// @Не выбрана.
        /// </summary>
        public string GetSaleForUser (string login, string password, string productTypeID, string locale, string version, string supportLibVersion) {
            // Same signed-reply flow as GetPurchasedProducts, also blocking on .Result, with
            // product type, locale, product version and library version sent as plain fields.
            try
            {
                TraceRequests("GetSaleForUser (+)");
                TraceRequests($"login: {login}, currentProductType: {productTypeID}, currentLocale: {locale}, productVersion: {version}, manager version: {supportLibVersion}");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "ProductTypeId", productTypeID },
                    { "UserLocale", locale },
                    { "ProductVersion", version },
                    { "ManagerLibVersion", supportLibVersion },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                var httpResponse = HttpPostAsync (GetSaleForUserUrl, data).Result;

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }
                
                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                // A missing "response" element here returns GetSaleForUserErrorServer rather than
                // UnknownServerError, which the other methods use.
                if (responseNode == null)
                    return StringResources.GetSaleForUserErrorServer;

                if (CheckWebServiceError(responseNode.InnerText, "GetSaleForUserErrorLog.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) Продукт: {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                // Logged under the GetSaleForUserErrorServer text, but the caller still receives
                // UnknownError.
                Logger.Write(StringResources.GetSaleForUserErrorServer, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("GetSaleForUser (-)");
            }
        }

        /// <summary>
        /// Registers a machine against a sale by sending the Base64 hardware file and the computer
        /// name. It returns the decrypted, signed result, or an error string.
        /// </summary>
        public async Task<string> AddHardware(string login, string password, string saleId, string base64HardwareIdFile, string computerName)
        {
            try
            {
                TraceRequests("AddHardware (+)");
                // The interpolated string is built even when tracing is off. A null
                // base64HardwareIdFile therefore throws here and returns UnknownError before any
                // request is sent.
                TraceRequests($"login: {login}, saleId: {saleId}, computerName: {computerName}, compDatSize: {base64HardwareIdFile.Length}");
                var data = new Dictionary<string, string>
                {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "SaleId", saleId },
                    { "CompDat", base64HardwareIdFile },
                    { "CompName", computerName},
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                var httpResponse = await HttpPostAsync(AddHardwareUrl, data);
                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }
                
                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                
                
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "AddHardwareId.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("AddHardware (-)");
            }
        }

        /// <summary>
        /// Sends the same fields as AddHardware, minus CompName, to GetHardwareIdUrl, and returns
        /// the decrypted, signed reply.
        /// </summary>
        public async Task<string> GetHardwareId (string login, string password, string saleId, string base64HardwareIdFile, string authSeed) {
            try
            {
                TraceRequests("GetHardwareId (+)");
                TraceRequests($"login: {login}, saleId: {saleId}, compDatSize: {base64HardwareIdFile.Length}");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "SaleId", saleId },
                    { "CompDat", base64HardwareIdFile },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                var httpResponse = await HttpPostAsync(GetHardwareIdUrl, data);

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "GetHardwareIdSignature.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("GetHardwareId (-)");
            }
        }

        /// <summary>
        /// Identifies the machine by hardwareId rather than by hardware file, and returns the
        /// decrypted, signed reply.
        /// </summary>
        public async Task<string> RemoveHardware (string login, string password, string saleId, string hardwareId) {
            try
            {
                TraceRequests("RemoveHardware (+)");
                TraceRequests($"Login: {login}, SaleId: {saleId}, HardwareId: {hardwareId}");

                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "SaleId", saleId },
                    { "HardwareId", hardwareId},
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                var httpResponse = await HttpPostAsync(RemoveHardwareUrl, data);

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "GetHardwareReleaseIDSignature.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests($"RemoveHardware (-)");
            }
        }
        /// <summary>
        /// Sets the activation flag of a machine on a sale.
        /// </summary>
        public async Task<string> SetHardwareActivateStatus(string login, string password, string saleId, string hardwareId , bool needActivateHardware, bool status)
        {
            try
            {
                TraceRequests("SetHardwareActivateStatus (+)");
                TraceRequests(
                    $"Login: {login}, SaleId: {saleId}, HardwareId: {hardwareId}, needActivate: {needActivateHardware}, isActivate: {status}");
                // When activation is not required, it returns NotNeedActivateHardwareId at once,
                // with no request sent.
                if (!needActivateHardware)
                    return StringResources.NotNeedActivateHardwareId;
                // bool.ToString sends "True" or "False" as the NeedActive value.
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "SaleId", saleId },
                    { "HardwareId", hardwareId},
                    { "NeedActive", status.ToString() },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (string.Empty)) }
                };

                var httpResponse = await HttpPostAsync (SetHardwareActiveStatusUrl, data);

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "SetHardwareActiveStatus.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("SetHardwareActivateStatus (-)");
            }
        }
        
        /// <summary>
        /// Requests the license files for one machine and sale, and returns the decrypted payload.
        /// </summary>
        public async Task<string> DownloadLiscenseFiles(string login, string password, string saleId, string productVersion, string hardwareId)
        {
            try
            {
                TraceRequests("DownloadLiscenseFiles (+)");
                TraceRequests($"Login: {login}, SaleId: {saleId}, HardwareId: {hardwareId}, ProductVersion: {productVersion}");
                // The product version travels only inside the encrypted field, as
                // "ProductVersion:<version>". For example, version 2.1 is encrypted as
                // "ProductVersion:2.1".
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "SaleId", saleId },
                    { "HardwareId", hardwareId},
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData ($"ProductVersion:{productVersion}")) }
                };

                var httpResponse = await HttpPostAsync(DownloadLiscenseFilesUrl, data);
                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "SetDownloadLiscenseFiles.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);

                // Only the payload length is traced, not its contents.
                TraceRequests($"(-) DataSize: {decrypted.DecriptionResult.Length}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("DownloadLiscenseFiles (-)");
            }
        }
        
        /// <summary>
        /// Creates a demo sale. The product type travels only inside the encrypted UserPublicKey
        /// field, while locale is sent in plain.
        /// </summary>
        public async Task<string> AddDemoSale (string login, string password, string locale, string productTypeId) {
            try
            {
                TraceRequests("AddDemoSale (+)");
                TraceRequests($"login: {login}, locale: {locale}, productTypeId: {productTypeId}");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "UserLocale", locale },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (productTypeId)) }
                };

                var httpResponse = await HttpPostAsync(AddDemoSaleUrl, data);

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "AddDemoSaleResponse.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("AddDemoSale (-)");
            }
        }

        /// <summary>
        /// Requests a license key for a sale, sending the sale Id only in encrypted form.
        /// </summary>
        public async Task<string> GetProxifierLicenseKey(string login, string password, SaleDescription sale)
        {
            try
            {
                TraceRequests("GetProxifierLicenseKey (+)");
                // A null sale throws here, before the request, and returns UnknownError.
                TraceRequests($"Login: {login}, SaleId: {sale.Id}");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", password },
                    { "UserPublicKey", Convert.ToBase64String (_rsaUniPacker.EncryptData (sale.Id)) }
                };

                var httpResponse = await HttpPostAsync(GetProxifierLicenseKeyUrl, data);

                if (!httpResponse.Item1)
                {
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
                    return httpResponse.Item2;
                }

                var responseXmlDocument = new System.Xml.XmlDocument();
                responseXmlDocument.LoadXml(httpResponse.Item2);
                var responseNode = responseXmlDocument["response"];
                if (responseNode == null)
                    return StringResources.UnknownServerError;

                if (CheckWebServiceError(responseNode.InnerText, "GetProxifierLicenseKeyUrlResponse.txt"))
                {
                    TraceRequests($"Ошибка при запросе: {responseNode.InnerText}");
                    return responseNode.InnerText;
                }

                var decrypted = _rsaUniPacker.DecryptData(Convert.FromBase64String(responseNode.InnerText));

                if(decrypted.IsErrorDecryption || !decrypted.IsSigned)
                    throw new Exception(StringResources.ServerKeyError);
                TraceRequests($"(-) {decrypted.DecriptionResult}");
                return decrypted.DecriptionResult;
            }
            catch (AuthenticationException e)
            {
                Logger.Write(StringResources.AuthenticationError, e);
                return StringResources.AuthenticationServerError;
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
                return StringResources.UnknownError;
            }
            finally
            {
                TraceRequests("GetProxifierLicenseKey (-)");
            }
        }
        
        /// <summary>
        /// Blocks on .Result and returns nothing. A failed status is only traced, and any exception
        /// is only logged. The reply body is not parsed.
        /// </summary>
        public void ReportBug (string login, string pass, string message) {
            try
            {
                TraceRequests("ReportBug (+)");
                var data = new Dictionary<string, string> {
                    { "UserLoginMail", login },
                    { "UserPassword", pass },
                    { "BugMessage", message }
                };

                var httpResponse = HttpPostAsync(ReportBugUrl, data).Result;
                if (!httpResponse.Item1)
                    TraceRequests($"Ошибка при запросе: {httpResponse.Item2}");
            }
            catch (Exception e)
            {
                Logger.Write(StringResources.UnknownServerError, e);
            }
            finally
            {
                TraceRequests("ReportBug (-)");
            }
        }

        /// <summary>
        /// Returns true for text beginning with "0x", such as "0x0005", and logs it with logName.
        /// </summary>
        private bool CheckWebServiceError(string res, string logName) {
            if (!res.StartsWith("0x"))
                return false;
            Logger.WriteE($"Ошибка при запрсое: {logName} {res}");
            return true;
        }

        /// <summary>
        /// Writes "WSF: "-prefixed lines to Logger only when NeedTraceRequests is set.
        /// </summary>
        private void TraceRequests(string message)
        {
            if(!NeedTraceRequests)
                return;
            Logger.Write("WSF: " + message);
        }

        /// <summary>
        /// Defaults to false, so request tracing stays off until a caller sets it. Trace arguments
        /// are still formatted either way.
        /// </summary>
        public bool NeedTraceRequests;
    }
}
