/*
 * Tests how SaleHardwareAccessibility plans the steps that bring a given hardware into a sale, and
 * what the plan costs. Helpers build a sale with a hardware limit, an activation limit and a
 * removal allowance, then run DefineOperations. They read the private _operations list through
 * reflection to check which operation types were chosen, in what order, and which devices they act
 * on.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using SupportLib.SaleOperations;
using Xunit;

namespace SupportLib.Tests
{
    public class SaleHardwareAccessibilityTests
    {
        private static HardwareDescription Device(string id, int day, bool activated)
        {
            // Only the day varies between devices, so it alone sets which device counts as least
            // recently used.
            return new HardwareDescription { Id = id, Name = id, UsageDate = new DateTime(2026, 1, day), IsActivated = activated };
        }

        private static SaleDescription Sale(int hardwareLimit, int activatedLimit, int removals, params HardwareDescription[] devices)
        {
            var sale = new SaleDescription { Id = "1", ProductPackName = "Pack", HardwareLimit = hardwareLimit, ActivatedLimit = activatedLimit, CountOfAvailableRemovals = removals };
            sale.HardwareList.AddRange(devices);
            return sale;
        }

        private static SaleHardwareAccessibility Plan(SaleDescription sale, HardwareDescription hardware)
        {
            var accessibility = new SaleHardwareAccessibility { Sale = sale, Hardware = hardware };
            accessibility.DefineOperations();
            return accessibility;
        }

        private static object[] Operations(SaleHardwareAccessibility accessibility)
        {
            // _operations is private, so reflection is the only way to see the plan, and renaming
            // the field breaks these tests.
            var field = typeof(SaleHardwareAccessibility).GetField("_operations", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((IEnumerable)field.GetValue(accessibility)).Cast<object>().ToArray();
        }

        [Fact]
        public void ActivatedHardwareNeedsNoSteps()
        {
            var sale = Sale(2, 1, 1, Device("a", 1, true));
            sale.SaleDate = new DateTime(2026, 3, 4);
            // Hardware that is already in the sale and activated needs no step, so the cost is 0.
            // ToString shows the pack name, the sale date, the device count against the hardware
            // limit, and the device ids.
            var accessibility = Plan(sale, new HardwareDescription { Id = "a" });

            Assert.True(accessibility.IsAvailable);
            Assert.Empty(Operations(accessibility));
            Assert.Equal(0, accessibility.Cost);
            Assert.Equal("Pack - 04.03.26 [ 1 из 2 ; a ]", accessibility.ToString());
        }

        [Fact]
        public void NewHardwareInAFullSaleRemovesAddsDeactivatesAndActivates()
        {
            var oldest = Device("old", 1, false);
            var active = Device("active", 5, true);
            // The sale holds 2 of 2 devices with 1 of 1 activated and 1 removal left. New hardware
            // therefore needs four steps: remove the older inactive device, add the new one,
            // deactivate the active one, then activate the added one.
            var accessibility = Plan(Sale(2, 1, 1, active, oldest), new HardwareDescription { Id = "new" });

            var operations = Operations(accessibility);
            Assert.Equal(new[] { typeof(RemoveHardwareSaleOperation), typeof(AddHardwareSaleOperation), typeof(DeactivateHardwareSaleOperation), typeof(ActivateHardwareSaleOperation) },
                operations.Select(o => o.GetType()).ToArray());
            Assert.Same(oldest, ((RemoveHardwareSaleOperation)operations[0]).HardwareValue.Value);
            Assert.Same(active, ((DeactivateHardwareSaleOperation)operations[2]).HardwareValue.Value);
            // Activate holds the very object the add step creates, so it acts on hardware that
            // exists only once the add has run.
            Assert.Same(((AddHardwareSaleOperation)operations[1]).AddedHardware, ((ActivateHardwareSaleOperation)operations[3]).HardwareValue);
            Assert.Equal(170, accessibility.Cost);
        }

        [Fact]
        public void AFullSaleWithNoRemovalsLeftIsNotAvailable()
        {
            var accessibility = Plan(Sale(1, 1, 0, Device("a", 1, true)), new HardwareDescription { Id = "new" });

            // A full sale with no removals left gives no plan. ErrorCode says why, and Cost is
            // int.MaxValue instead of a real price.
            Assert.False(accessibility.IsAvailable);
            Assert.Equal(ErrCode.CanNotDeleteHardware, accessibility.ErrorCode);
            Assert.Equal(int.MaxValue, accessibility.Cost);
        }

        [Fact]
        public void KnownHardwareAtTheActivationLimitDeactivatesTheLeastRecentlyUsed()
        {
            var recent = Device("recent", 9, true);
            var leastRecent = Device("least", 2, true);
            var known = Device("known", 5, false);
            // Known hardware is already in the sale but inactive, and both activation slots are
            // used. The active device with the earlier UsageDate (day 2, not day 9) is deactivated
            // before known is activated. No removal is needed, so 0 removals suffice.
            var accessibility = Plan(Sale(3, 2, 0, recent, leastRecent, known), new HardwareDescription { Id = "known" });

            var operations = Operations(accessibility);
            Assert.Equal(2, operations.Length);
            Assert.Same(leastRecent, ((DeactivateHardwareSaleOperation)operations[0]).HardwareValue.Value);
            Assert.Same(known, ((ActivateHardwareSaleOperation)operations[1]).HardwareValue.Value);
            Assert.Equal(20, accessibility.Cost);
        }
    }
}
