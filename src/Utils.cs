/*
 * Translates server error text into ErrCode values and ErrCode values into display messages,
 * computes MD5 hex hashes with a FIPS probe, and reads and writes product registration data under
 * the current user's registry. The registry readers share key layouts built from PC format strings
 * and parse dates from the string form of DateTime.ToBinary, which SetLastLicenseHelperStart also
 * writes. Every registry method catches its own exceptions and reports failure as false, a
 * fallback time or a log entry. The exceptions are TestHashString, which catches only
 * InvalidOperationException, and the two ErrCode converters, which catch nothing.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Globals_Static;
using Microsoft.Win32;
using Description = System.ComponentModel.DescriptionAttribute;
using InstUniPacker;
using InstInterface;

namespace SupportLib
{
    /// <summary>
    /// Holds only static members and no state, so calls may come in any order.
    /// </summary>
    public static class Utils
    {
        #region ToErrCode

        /// <summary>
        /// Extension on server reply text. It trims and lowercases the text, keeps the part before
        /// the first carriage return and removes every '/', '!' and '.', then compares the result
        /// with the PC constants. For example, "Abc!\r\nmore" becomes "abc". A constant can match
        /// only if it is written in this reduced lowercase form.
        /// </summary>
        public static ErrCode ToErrCode(this string errorText)
        {
            // A null errorText throws here, because nothing in the method catches it.
            var s = errorText.Trim().ToLower();
            // Empty or whitespace-only text is not passed to ReportBug and falls through to the
            // empty case, which returns None.
            if(s != string.Empty)
            {
                UserAreaFunctions.Instance.ReportBug(s);
            }

            if(s != string.Empty)
            {
                // Only '\r' splits the text, so text that breaks lines with "\n" alone keeps all
                // of its lines and will not match any constant.
                s = s.Split('\r')[0];
                var chars = s.Where(e => !(e == '/' || e == '!' || e == '.'));
                s = new string(chars.ToArray());
            }

            switch(s)
            {
                case PC.NoSuchUser: return ErrCode.NoSuchUser;
                // A wrong login or password gives the same code as an unknown user.
                case PC.InvalidLoginOrPassword: return ErrCode.NoSuchUser;
                case PC.NoSuchProduct: return ErrCode.NoSuchProduct;
                case PC.ThisHardwareIsVirtualPc: return ErrCode.ThisHardwareIsVirtualPc;
                case PC.CanNotDeleteHardware: return ErrCode.CanNotDeleteHardware;
                case PC.DemoExpired: return ErrCode.DemoExpired;
                case PC.UserAlreadyExists: return ErrCode.UserAlreadyExists;
                case PC.NoSuchHardwareForThisSale: return ErrCode.NoSuchHardwareForThisSale;
                case PC.InvalidHardwareFile: return ErrCode.InvalidHardwareFile;
                case PC.UntrustedIp: return ErrCode.UntrustedIp;
                case PC.CannotActivateThisHardware: return ErrCode.CannotActivateThisHardware;
                case PC.BlockedIp: return ErrCode.BlockedIp;
                case "": return ErrCode.None;
                default:
                    // Logs the original untrimmed text rather than the reduced form that was
                    // compared.
                    Logger.WriteE(string.Format(Err.UnknownServerText, errorText));
                    return ErrCode.UnknownError;
            }
        }

        /// <summary>
        /// Reads the Description attribute on the enum member and falls back to the member's name.
        /// A value that is not a defined member, such as a cast integer, gives a null field, and
        /// GetCustomAttribute then throws. Every message produced here is also passed to ReportBug.
        /// </summary>
        public static string ToMessage(ErrCode errCode)
        {
            Description description = (Description)Attribute.GetCustomAttribute(errCode.GetType().GetField(errCode.ToString()), typeof(Description));
            string message = description == null ? errCode.ToString() : description.Description;
            UserAreaFunctions.Instance.ReportBug(message);
            return message;
        }

        /// <summary>
        /// Returns the MD5 of the ASCII bytes of value as 32 lowercase hex characters. ASCII
        /// encoding turns each non-ASCII character into '?', so different inputs can hash the same.
        /// </summary>
        public static string HashString(string value)
        {
            // On a machine that enforces the FIPS policy, creating this provider throws
            // InvalidOperationException, which TestHashString relies on.
            using var md5 = new MD5CryptoServiceProvider();
            var data = Encoding.ASCII.GetBytes(value);
            data = md5.ComputeHash(data);
            var hex = string.Empty;
            for(var i = 0; i < data.Length; i++)
            {
                // Each of the 16 hash bytes adds two characters, for example 0xAB gives "ab" and
                // 0x05 gives "05".
                hex += data[i].ToString("X2").ToLower();
            }

            return hex;
        }

        /// <summary>
        /// Checks whether HashString works on this machine. Only InvalidOperationException is
        /// caught, so any other exception reaches the caller.
        /// </summary>
        public static bool TestHashString()
        {
            try
            {
                HashString(PC.HashTestText);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                // Every InvalidOperationException is logged before the method checks its message
                // for the FIPS marker.
                Logger.Write(string.Empty, ex);
                if (ex.Message.Contains(PC.FipsErrorMarker))
                {
                    // Reached only when the hash fails with a message containing PC.FipsErrorMarker; the value
                    // under PC.FipsEnabledValue is set to 0 and the hash is retried once, so a false result
                    // means either no key, a zero value already, or a second failure.
                    using var regKey = Registry.LocalMachine.OpenSubKey(PC.FipsAlgorithmPolicyKey, true);
                    if (regKey != null)
                    {
                        // The unboxing cast throws if the value is missing or is not a DWORD, and
                        // that exception is not caught here.
                        var fipsEnabled = (int)regKey.GetValue(PC.FipsEnabledValue);
                        if (fipsEnabled != 0)
                        {
                            // Writing to LocalMachine needs write access to the key, and a denial
                            // there escapes the method.
                            regKey.SetValue(PC.FipsEnabledValue, 0);
                            try
                            {
                                HashString(PC.HashTestText);
                                return true;
                            }
                            catch (InvalidOperationException ex2)
                            {
                                Logger.Write(string.Empty, ex2);
                                return false;
                            }
                        }

                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true only when the key for this exact version exists and every collected file or
        /// directory still exists. When the key is missing, it returns false and fills
        /// otherDescriptions with older versions found in two other key layouts. Any exception
        /// returns false, and desc may then be partly filled.
        /// </summary>
        public static bool CheckProductRegistration(string manufacturer, string locale,
            string name, string version, out ProductDescription desc, out List<ProductDescription> otherDescriptions)
        {
			desc = new ProductDescription();
			otherDescriptions = new List<ProductDescription>();
			try
			{
				var productRegistered = true;
				var regName = string.Format(PC.ProductKeyFormat, manufacturer, locale, name, version);
				// A malformed version such as "1" throws here, and the catch turns it into false.
				var versionProduct = new Version(version);
				Logger.Write(PC.CheckingRegistrationLog + regName + PC.LogQuote);
                using (var mainKey = Registry.CurrentUser.OpenSubKey(regName))
				{
					if (mainKey != null)
					{
						desc.Name = name;
						desc.TypeID = (string)mainKey.GetValue(PC.TypeIdValue);
						// A missing build date value makes long.Parse receive null and throw, so
						// the method returns false.
						desc.BuildDate = DateTime.FromBinary(long.Parse((string)mainKey.GetValue(PC.BuildDateValue)));
						desc.BuildId = mainKey.GetValue(PC.BuildIdValue) as string ?? string.Empty;
						desc.Version = (string)mainKey.GetValue(PC.VersionValue);
						desc.Locale = (string)mainKey.GetValue(PC.LocaleValue);
						desc.Manufacturer = PC.ManufacturerName;
						desc.RegistryPath = regName;
						desc.InstallDir = (string)mainKey.GetValue(PC.InstallDirValue);
						var files = new List<FileSystemInfo>();
						// The install directory is read again as a string so that the exists check
						// below can leave it out.
						var instPath = mainKey.GetValue(PC.InstallDirValue) as string;
						using var colKey = mainKey.OpenSubKey(PC.CollectedFilesKey, false);
						if (colKey != null)
						{
							// When the key's default value names a file, the list comes from that
							// file. When the default value is empty, the key's own value names are
							// the paths.
							var colPath = colKey.GetValue(null) as string;
							if (!string.IsNullOrEmpty(colPath))
							{
								if(File.Exists(colPath))
								{
									var collectedLines = File.ReadAllLines(colPath);
									// The collection file is read as pairs of lines: a path, then
									// a marker line where PC.DirectoryMarker means directory. An odd line
									// count makes collectedLines[i+1] throw on the last entry, which the
									// outer catch turns into false.
									for(int i=0;i<collectedLines.Length;i+=2)
									{
										// A line without a directory separator is skipped together
										// with the marker line that follows it.
										if (collectedLines[i].Contains(PC.DirectorySeparator))
											files.Add(collectedLines[i+1] == PC.DirectoryMarker?(FileSystemInfo)new DirectoryInfo(collectedLines[i]):new FileInfo(collectedLines[i]));
									}
								}
							}
							else
							{
								// Each value name that contains a separator is a path, and the
								// data stored under it is the marker.
								foreach (var str in new List<string>(colKey.GetValueNames()).FindAll(valName => valName.Contains(PC.DirectorySeparator)))
									files.Add(colKey.GetValue(str) as string == PC.DirectoryMarker ? (FileSystemInfo)new DirectoryInfo(str) : new FileInfo(str));
							}
						}
						// The comparison is an exact string match, so an install path that differs
						// only by a trailing separator is still checked. An empty list leaves the
						// result true.
						foreach(var fsi in files.FindAll(i=>i.FullName != instPath))
							productRegistered &= fsi.Exists;
					}
					else
					{
						// The result stays false even when older versions are found below, because
						// those are only offered through otherDescriptions.
						productRegistered = false;
						// Two other key layouts are searched: one with a subkey for each product
						// under a locale path, and one single key without a locale.
						var oldMainPath = string.Format(PC.LocaleKeyFormat, manufacturer, locale, name);
						var oldMainPathReg = string.Format(PC.OldProductKeyFormat, manufacturer, name);
						using (var manufacturerKeyTemp = Registry.CurrentUser.OpenSubKey(oldMainPath))
						{
							if (manufacturerKeyTemp != null)
								foreach (string path in manufacturerKeyTemp.GetSubKeyNames())
								{
									using (var productKeyTemp = manufacturerKeyTemp.OpenSubKey(path))
									{
										if (productKeyTemp != null)
										{
											ProductDescription productDescription = new ProductDescription()
											{
												Name = name,
												TypeID = (string) productKeyTemp.GetValue(PC.TypeIdValue),
												BuildDate = DateTime.FromBinary(long.Parse((string) productKeyTemp.GetValue(PC.BuildDateValue))),
												BuildId = productKeyTemp.GetValue(PC.BuildIdValue) as string ?? string.Empty,
												Version = (string) productKeyTemp.GetValue(PC.VersionValue),
												Locale = (string) productKeyTemp.GetValue(PC.LocaleValue),
												Manufacturer = PC.ManufacturerName,
												RegistryPath = string.Format(PC.PathJoinFormat, oldMainPath, path),
												InstallDir = (string) productKeyTemp.GetValue(PC.InstallDirValue)
											};
											// Only a strictly lower version with a matching locale
											// is kept. For example, version "2.0" against a stored
											// "1.5" is added, but against "2.0" it is not.
											var anotherVersion = new Version(productDescription.Version);
											if (versionProduct > anotherVersion &&
												locale.ToLower() == productDescription.Locale.ToLower() &&
												name.ToLower() == productDescription.Name.ToLower())
												otherDescriptions.Add(productDescription);
										}
									}
								}

						}
						// This lookup runs regardless of the loop above, so both layouts can add
						// entries.
						using (var productKeyTemp = Registry.CurrentUser.OpenSubKey(oldMainPathReg))
						{
							if (productKeyTemp!= null)
							{
								ProductDescription productDescription = new ProductDescription()
								{
									Name = name,
									TypeID = (string) productKeyTemp.GetValue(PC.TypeIdValue),
									BuildDate = DateTime.FromBinary(long.Parse((string) productKeyTemp.GetValue(PC.BuildDateValue))),
									BuildId = productKeyTemp.GetValue(PC.BuildIdValue) as string ?? string.Empty,
									Version = (string) productKeyTemp.GetValue(PC.VersionValue),
									Locale = (string) productKeyTemp.GetValue(PC.LocaleValue),
									Manufacturer = PC.ManufacturerName,
									RegistryPath = oldMainPathReg,
									InstallDir = string.Format(PC.PathJoinFormat, productKeyTemp.GetValue(PC.InstallDirValue), name),
									OldInstallStyle = true
								};
								var anotherVersion = new Version(productDescription.Version);
								if (versionProduct > anotherVersion &&
									locale.ToLower() == productDescription.Locale.ToLower() &&
									name.ToLower() == productDescription.Name.ToLower())
									otherDescriptions.Add(productDescription);
							}
						}
					}
				}
				return productRegistered;
			}
			catch(Exception ex)
			{
				Logger.Write(PC.ReadRegistrationError + ex, ex);
				return false;
			}
        }

        /// <summary>
        /// Returns default(DateTime) when the value is absent. Any error, including a missing
        /// product key that makes mainKey null, returns DateTime.Now instead.
        /// </summary>
        public static DateTime GetLastLicenseHelperStart( string manufacturer, string locale, string product, string version)
        {
            try
            {
                string regName = string.Format(PC.ProductKeyFormat, manufacturer, locale, product, version);
                var dateTime= new DateTime();
                using (var mainKey = Registry.CurrentUser.OpenSubKey(regName))
                {
                    if (mainKey.GetValue(PC.LastLicenseHelperStartValue) == null)
                        return dateTime;
                    dateTime = DateTime.FromBinary(long.Parse((string) mainKey.GetValue(PC.LastLicenseHelperStartValue)));
                }
                return dateTime;
            }
            catch(Exception ex)
            {
                Logger.Write( PC.ReadLastStartError+ex, ex);
                // On failure the caller sees the current time, as if the helper had just started.
                return DateTime.Now;
            }


        }

        /// <summary>
        /// Stores the time as the string form of ToBinary, as readers parse it; failures, such as
        /// a missing key, are only logged.
        /// </summary>
        public static void SetLastLicenseHelperStart( string manufacturer, string locale, string product, string version, DateTime dateTime )
        {
            try
            {
                string regName = string.Format(PC.ProductKeyFormat, manufacturer, locale, product, version);
                // The key is opened for writing, and if it is missing the null reference is caught
                // and logged below.
                using (RegistryKey mainKey = Registry.CurrentUser.OpenSubKey(regName, true))
                {
                    mainKey.SetValue(PC.LastLicenseHelperStartValue, dateTime.ToBinary().ToString());
                }
            }catch(Exception ex)
            {
                Logger.Write(PC.WriteLastStartError + ex, ex);
            }
        }

        /// <summary>
        /// Treats each subkey of the manufacturer key as one product named after the subkey, and
        /// does not set Manufacturer or RegistryPath. Returns false when the manufacturer key is
        /// missing or any product fails to parse, and in that case products keeps the entries read
        /// before the failure.
        /// </summary>
        public static bool GetInstalledProducts(string manufacturer, out List<ProductDescription> products)
        {
            products = new List<ProductDescription>();
            try
            {
                Logger.Write(PC.ReadingInstalledProductsLog + manufacturer + PC.LogQuote);

                using var manufacturerKey = Registry.CurrentUser.OpenSubKey(PC.SoftwareKeyPrefix + manufacturer);
                if (manufacturerKey == null)
                    return false;
                foreach (string path in new List<string>(manufacturerKey.GetSubKeyNames()))
                {
                    using var productKey = manufacturerKey.OpenSubKey(path);
                    var productDescription = new ProductDescription
                    {
                        Name = path,
                        TypeID = (string) productKey.GetValue(PC.TypeIdValue),
                        BuildDate = DateTime.FromBinary(long.Parse((string) productKey.GetValue(PC.BuildDateValue))),
                        BuildId = productKey.GetValue(PC.BuildIdValue) as string ?? string.Empty,
                        Version = (string) productKey.GetValue(PC.VersionValue),
                        Locale = (string) productKey.GetValue(PC.LocaleValue),
                        InstallDir = (string) productKey.GetValue(PC.InstallDirValue)
                    };
                    products.Add(productDescription);
                }
                manufacturerKey.Close();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(PC.ReadRegistrationError + ex, ex);
                return false;
            }
        }
        #endregion
    }
}
