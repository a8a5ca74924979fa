/*
 * Runs the user-account and licensing steps on top of the shared UserAreaFunctions object and
 * reports most results through settable callbacks instead of return values. Init must run first,
 * because every other method goes through the reference it stores. The steps are: check or
 * register the user, generate a hardware id file with an external program, pair each of the user's
 * sales with that hardware to find the usable ones, then execute a pair's operations and download
 * its license. Callbacks run on the calling thread before the method returns. Most are skipped
 * when unset, except AddDemoSaleDone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using InstGlobal.UserAuth;
using InstInterface;

namespace SupportLib
{
    public class UserOperations
    {
        /// <summary>
        /// Set by Init. It keeps the object obtained then, even if Instance later replaces its
        /// cached object.
        /// </summary>
        private UserAreaFunctions _userFunctions;

        /// <summary>
        /// Called by both GetUser and RegisterDemoUser with the updated user and the error code,
        /// including on failure.
        /// </summary>
        public Action<User, ErrCode> GetUserDone { get; set; }

        public Action<User, bool, ErrCode> AddDemoSaleDone { get; set; }

        public Action<string> CreateHardwareFileDone { get; set; }

        public Action<List<SaleHardwareAccessibility>, ErrCode> GetAvailableSalesDone { get; set; }

        public Action<License, ErrCode> GetLicensesDone { get; set; }

        public Action<string> GetProxifierLicenseKeyDone { get; set; }

        public bool Initialized { get { return _userFunctions != null && _userFunctions.Initialized; } }

        public void Init()
        {
            _userFunctions = UserAreaFunctions.Instance;
            UserAreaFunctions.Instance.NameOfUsing = "Support SupportLib UserOperations";
        }

        /// <summary>
        /// On success, sets UserId. For a user who is not a club member and whose service-side
        /// visible login differs from the entered login, it rewrites Login to "&lt;userId&gt;@"
        /// followed by a fixed users domain. On failure the user is left unchanged, and the code
        /// still reaches GetUserDone.
        /// </summary>
        public void GetUser(User user)
        {
            ErrCode errorCode;
            string userId, visibleLogin;
            
            var auth = _userFunctions.IsUserExists(user.Login, user.PasswordHash, out userId, out visibleLogin, out errorCode);
            if (auth)
            {
                user.UserId = userId;
                if (!user.IsZenvalorClub && visibleLogin != user.Login)
                {
                    user.Login = userId + "@users.ralrovio.com";
                }
                if (visibleLogin != null)
                {
                    user.VisibleLogin = visibleLogin;
                }
            }
            if (GetUserDone != null) GetUserDone.Invoke(user, errorCode);
        }

        /// <summary>
        /// Falls back to the user's own Login when the service returns nothing, so VisibleLogin is
        /// never null after this call.
        /// </summary>
        public ErrCode ResolveUserLogin(User user)
        {
            ErrCode errCode;
            user.VisibleLogin = _userFunctions.ResolveUserLogin(user.Login, out errCode) ?? user.Login;
            return errCode;
        }

        /// <summary>
        /// The hash covers the login, the locale and a fixed suffix. Only on success are the
        /// password and VisibleLogin set. UserId and the rewritten Login are set only when the
        /// returned visible login differs from the entered one.
        /// </summary>
        public void RegisterDemoUser(User user, string locale)
        {
            ErrCode errorCode;
            string userId;
            string visibleLogin;

            var hash = Utils.HashString(user.Login + locale + "CyneRex");
            var password = _userFunctions.RegisterDemoUser(user.Login,locale, hash, out userId, out visibleLogin, out errorCode);
            if (errorCode == ErrCode.None)
            {
                if (visibleLogin != user.Login)
                {
                    user.Login = string.Format("{0}@users.ralrovio.com", userId);
                    user.UserId = userId;
                }
                user.Password = password;
                user.VisibleLogin = visibleLogin;
            }
            if (GetUserDone != null) GetUserDone.Invoke(user, errorCode);
        }

        public void AddDemoSaleForUser(User user, string locale, string productTypeId)
        {
            ErrCode errorCode;
            var result = _userFunctions.AddDemoSale(user.Login, user.PasswordHash, locale, productTypeId, out errorCode);
            // Invoked without a null check, so AddDemoSaleDone has to be assigned before this
            // method is called.
            AddDemoSaleDone.Invoke(user, result, errorCode);
        }

        /// <summary>
        /// Runs the generator at the given path and reports the first .dat file it writes as a
        /// Base64 string. On any failure, including a timeout, the error is logged and the callback
        /// gets an empty string.
        /// </summary>
        public void CreateHardwareFile(string hidgenPath)
        {
            Process hidGen = null;
            var folder = string.Empty;
            string fileHWIDBase64 = string.Empty;
            try
            {
                folder = Path.GetDirectoryName(hidgenPath);


                // Old .dat files are removed first, so the polling loop can only find a file made
                // by this run.
                foreach (var file in new List<string>(Directory.GetFiles(folder, "*.dat")))
                {
                    File.Delete(file);
                }

                hidGen = Process.Start(new ProcessStartInfo(hidgenPath)
                                           {
                                            WorkingDirectory = folder,
                                            WindowStyle = ProcessWindowStyle.Hidden
                                           }
                                      );
                Logger.Write("HidGen started. Path: " + hidgenPath);
                Logger.Write("Working directory: " + folder);
                var fileCreated = string.Empty;
                // Polls once a second up to 300 times, about five minutes at most, and takes the
                // first .dat file found.
                int maxIteration = 300;
                for (var i = 0; i < maxIteration; i++)
                {
                    Thread.Sleep(1000);
                    var files = new List<string>(Directory.GetFiles(folder, "*.dat"));
                    if (files.Count > 0)
                    {
                        fileCreated = files[0];
                        break;
                    }
                }
                if (fileCreated == string.Empty)
                {
                    if (hidGen != null)
                    {
                        try
                        {
                            if (!hidGen.HasExited)
                            {
                                hidGen.Kill();
                                Logger.Write("HidGen killed");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("Error while killing hidgen: " + ex, ex);
                        }
                    }
                    // Caught by the catch block below. After a timeout the caller sees only an
                    // empty string.
                    throw new Exception("Файл HardwareId не был создан.");
                }
                fileHWIDBase64 = Convert.ToBase64String(File.ReadAllBytes(fileCreated));
            }
            catch (Exception ex)
            {
                Logger.Write("Error while creating HardwareIdFile" + ex, ex);
            }
            // Runs on both success and failure. The process is not otherwise waited for.
            hidGen?.Dispose();

            if (CreateHardwareFileDone != null) CreateHardwareFileDone.Invoke(fileHWIDBase64);
        }

        /// <summary>
        /// Fetches the sales, then asks for the hardware record of each sale against the same file.
        /// Any error code stops the work at once, and the finally block still reports the list as
        /// it stands, which is empty, together with that code.
        /// </summary>
        public void GetAvailableSales(User user, ProductDescription product, string base64HidFile)
        {
            var errorCode = ErrCode.None;
            List<SaleHardwareAccessibility> accessibles = new List<SaleHardwareAccessibility>();
            try
            {
                var sales = _userFunctions.GetSalesForUser(user.Login, user.PasswordHash, product, out errorCode);
                if (errorCode != ErrCode.None)
                    return;

                var pairs = new Dictionary<SaleDescription, HardwareDescription>();
                foreach (var sale in sales)
                {
                    var hardware = _userFunctions.GetHardware(user.Login, user.PasswordHash, sale, base64HidFile, out errorCode);
                    if (errorCode != ErrCode.None)
                        return;
                    pairs.Add(sale, hardware);
                }

                accessibles = new List<SaleHardwareAccessibility>();
                foreach (var pair in pairs)
                {
                    accessibles.Add(new SaleHardwareAccessibility
                    {
                        User = user,
                        Sale = pair.Key,
                        Hardware = pair.Value,
                    });
                }

                // DefineOperations runs on every pair before IsAvailable is read in the filter
                // below.
                accessibles.ForEach(x => x.DefineOperations());
                // Only the pairs that DefineOperations finds available are returned.
                accessibles = accessibles.FindAll(x => x.IsAvailable);
            }
            finally
            {
                if (GetAvailableSalesDone != null)
                {
                    GetAvailableSalesDone.Invoke(accessibles, errorCode);
                }
            }
        }

        /// <summary>
        /// Operations run before the download, and ProductVersion is set only after they succeed. A
        /// failure in either step reports a null license with the accessibility's error code. The
        /// callback runs in finally, even when an exception then propagates.
        /// </summary>
        public void GetLicenses(User user, ProductDescription product, SaleHardwareAccessibility accessibility)
        {
            var errorCode = ErrCode.None;
            License license = null;
            try
            {
                if (!accessibility.ExecuteOperations())
                {
                    errorCode = accessibility.ErrorCode;
                    return;
                }
                accessibility.ProductVersion = product.Version;

                license = accessibility.GetLicensesForThisAccessibility();
                if (license == null)
                {
                    errorCode = accessibility.ErrorCode;
                }
            }
            finally
            {
                if (GetLicensesDone != null)
                {
                    GetLicensesDone.Invoke(license, errorCode);
                }
            }
        }

        /// <summary>
        /// Passes the service reply straight to the callback, with no error code.
        /// </summary>
        public void GetProxifierLicenseKey(User user, SaleDescription sale)
        {
            var key = _userFunctions.GetProxifierLicenseKey(user.Login, user.PasswordHash, sale);
            if (GetProxifierLicenseKeyDone != null)
                GetProxifierLicenseKeyDone.Invoke(key);
        }
    }
}
