/*
 * A property bag with no logic. Each member stays null, false or DateTime.MinValue until a caller
 * sets it.
 */
using System;

namespace InstInterface
{
    /// <summary>
    /// An installed product as its registry key describes it.
    /// </summary>
    public class ProductDescription
    {
        public string Name { get; set; }

        public string TypeID { get; set; }

        public DateTime BuildDate { get; set; }

        public string BuildId { get; set; }

        public string Version { get; set; }

        public string Locale { get; set; }

        public string Manufacturer { get; set; }

        public string RegistryPath { get; set; }

        public string InstallDir { get; set; }

        public bool OldInstallStyle { get; set; }
    }
}
