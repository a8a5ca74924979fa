/*
 * Holds one sale's limits and the hardware list tied to it, which SaleHardwareAccessibility reads,
 * sorts and checks against HardwareLimit, ActivatedLimit and CountOfAvailableRemovals.
 */
using System;
using System.Collections.Generic;

namespace SupportLib
{
    public class SaleDescription
    {
        public SaleDescription()
        { }

        public string Id { get; set; }

        public string ProductPackName { get; set; }

        public DateTime SaleDate { get; set; }

        public int HardwareLimit { get; set; }

        public int ActivatedLimit { get; set; }

        public int CountOfAvailableRemovals { get; set; }

		/// <summary>
		/// The list is created once and never replaced, so callers change its contents in place;
		/// DefineOperations sorts it by UsageDate.
		/// </summary>
		private readonly List<HardwareDescription> _hardwareList = new List<HardwareDescription>();

        public List<HardwareDescription> HardwareList
        {
            get { return _hardwareList; }
        }

		/// <summary>
		/// Starts as true for every new sale.
		/// </summary>
		private bool _needActivate = true;

        public bool NeedActivate
        {
            get { return _needActivate; }
            set { _needActivate = value; }
        }
    }
}
