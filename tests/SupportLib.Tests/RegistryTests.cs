/*
 * Checks Utils' registry queries against product keys written under HKEY_CURRENT_USER\Software.
 * Each test gets its own random manufacturer name and temporary install folder, so runs don't
 * collide. Tests write product keys through WriteProduct and then call a Utils method. Dispose
 * removes the whole manufacturer subtree and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstInterface;
using Microsoft.Win32;
using Xunit;

namespace SupportLib.Tests
{
    public sealed class RegistryTests : IDisposable
    {
        private readonly string _manufacturer = "SupportLibTests" + Guid.NewGuid().ToString("N");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public RegistryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Passing false means a missing subtree raises no error, so Dispose also works when a
            // test wrote no keys.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + _manufacturer, false);
            Directory.Delete(_folder, true);
        }

        private RegistryKey WriteProduct(string path, string version)
        {
            var key = Registry.CurrentUser.CreateSubKey(@"Software\" + _manufacturer + @"\" + path);
            key.SetValue("TypeID", "7");
            // BuildDate is stored as the string of DateTime.ToBinary, and the registration check
            // reads it back as the same DateTime.
            key.SetValue("BuildDate", new DateTime(2026, 2, 1).ToBinary().ToString());
            key.SetValue("BuildId", "b1");
            key.SetValue("Version", version);
            key.SetValue("Locale", "ru");
            key.SetValue("InstallDir", _folder);
            return key;
        }

        [Fact]
        public void ARegisteredProductNeedsAllItsCollectedFiles()
        {
            var file = Path.Combine(_folder, "product.exe");
            File.WriteAllText(file, "x");
            // The product key path is locale\name\version under the manufacturer. CollectedFiles
            // maps each installed path to its kind.
            using (var key = WriteProduct(@"ru\Prod\2.0", "2.0"))
            using (var collected = key.CreateSubKey("CollectedFiles"))
            {
                collected.SetValue(file, "File");
                collected.SetValue(_folder, "Directory");
            }

            ProductDescription desc;
            List<ProductDescription> others;
            Assert.True(Utils.CheckProductRegistration(_manufacturer, "ru", "Prod", "2.0", out desc, out others));
            Assert.Equal("7", desc.TypeID);
            Assert.Equal(new DateTime(2026, 2, 1), desc.BuildDate);
            Assert.Equal(_folder, desc.InstallDir);

            // Removing one collected file makes the same check fail, so each listed path has to
            // exist for the product to count as registered.
            File.Delete(file);
            Assert.False(Utils.CheckProductRegistration(_manufacturer, "ru", "Prod", "2.0", out desc, out others));
        }

        [Fact]
        public void AnUnregisteredVersionListsOnlyOlderInstalls()
        {
            WriteProduct(@"ru\Prod\1.0", "1.0").Close();
            WriteProduct(@"ru\Prod\3.0", "3.0").Close();

            ProductDescription desc;
            List<ProductDescription> others;
            // Version 2.0 has no key, so the check fails. Of the other two installs, only 1.0
            // comes back in others, because 3.0 is newer than the version asked for.
            Assert.False(Utils.CheckProductRegistration(_manufacturer, "ru", "Prod", "2.0", out desc, out others));
            Assert.Equal("1.0", Assert.Single(others).Version);
        }

        [Fact]
        public void InstalledProductsAreTheManufacturersKeys()
        {
            // Mono keeps key names in lower case.
            WriteProduct("proda", "1.0").Close();
            WriteProduct("prodb", "2.0").Close();

            List<ProductDescription> products;
            Assert.True(Utils.GetInstalledProducts(_manufacturer, out products));
            // Each direct subkey of the manufacturer key becomes a product whose Name is the key
            // name.
            Assert.Equal(new[] { "proda", "prodb" }, products.ConvertAll(p => p.Name));
        }

        [Fact]
        public void TheLastLicenseHelperStartIsKept()
        {
            WriteProduct(@"ru\Prod\2.0", "2.0").Close();
            var start = new DateTime(2026, 12, 1, 10, 30, 0);

            Utils.SetLastLicenseHelperStart(_manufacturer, "ru", "Prod", "2.0", start);
            Assert.Equal(start, Utils.GetLastLicenseHelperStart(_manufacturer, "ru", "Prod", "2.0"));
        }
    }
}
