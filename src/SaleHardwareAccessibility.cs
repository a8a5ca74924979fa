/*
 * Plans and runs the sale operations that make one hardware unit usable under one sale, then
 * downloads its licenses. Callers set Sale, Hardware and User, then call DefineOperations, which
 * fills the ordered _operations list and sets IsAvailable, and then ExecuteOperations, which runs
 * that list. GetLicensesForThisAccessibility relies on the _hardware result chosen during
 * planning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstGlobal.UserAuth;
using InstInterface;
using SupportLib.SaleOperations;

namespace SupportLib
{
    public class SaleHardwareAccessibility
    {
        private readonly List<ISaleOperation> _operations = new List<ISaleOperation>();

	    /// <summary>
	    /// Set only by DefineOperations; when the unit is being added, this is the same object the
	    /// add operation exposes as AddedHardware.
	    /// </summary>
	    private ResultValue<HardwareDescription> _hardware;

        public SaleDescription Sale { get; set; }

        public HardwareDescription Hardware { get; set; }

        public User User { get; set; }

	    private bool _isAvailable;

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { _isAvailable = value; }
        }

	    private string _productVersion;

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        public int Cost
        {
            get
            {
                if (IsAvailable)
                    return _operations.Sum(o => o.Cost);

                // An unavailable plan costs int.MaxValue, so any comparison by cost puts it after
                // every available plan.
                return int.MaxValue;
            }
        }

	    private ErrCode _errorCode;

        public ErrCode ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public void DefineOperations()
        {
            if (Sale == null)
                throw new ArgumentNullException("Sale");

            if (Hardware == null)
                throw new ArgumentNullException("Hardware");

            // Reset first so that an early return leaves the plan unavailable, with no operations
            // left over from an earlier call.
            IsAvailable = false;
            _operations.Clear();

            ResultValue<HardwareDescription> addedHardware = null;
            HardwareDescription removedHardware = null;

            if (!Sale.HardwareList.Contains(Hardware))
            {
                // The sale is full, so the oldest-used unit must be removed first, which needs at
                // least one removal left.
                if (Sale.HardwareLimit == Sale.HardwareList.Count)
                {
                    if (Sale.CountOfAvailableRemovals == 0)
                    {
                        ErrorCode = ErrCode.CanNotDeleteHardware;
                        IsAvailable = false;

                        return;
                    }

                    // Sorting by UsageDate in ascending order puts the least recently used unit at
                    // index 0; the sort reorders Sale.HardwareList itself.
                    if (Sale.HardwareList.Count > 1)
                        Sale.HardwareList.Sort((x, y) => DateTime.Compare(x.UsageDate, y.UsageDate));

                    removedHardware = Sale.HardwareList[0];
                    _operations.Add(new RemoveHardwareSaleOperation { HardwareValue = new ResultValue<HardwareDescription>(removedHardware) });
                }

                var addHardware = new AddHardwareSaleOperation { Base64HardwareFile = Hardware.Base64FileContent, ComputerName = Environment.MachineName };
                _operations.Add(addHardware);

                addedHardware = addHardware.AddedHardware;
            }

            ResultValue<HardwareDescription> currentHardware;

            if (addedHardware != null)
                currentHardware = addedHardware;
            else
            {
                // The unit is already in the sale; if it is active, no operations are planned and
                // Cost is 0.
                currentHardware = new ResultValue<HardwareDescription> { Value = Sale.HardwareList.Find(h => h.Id == Hardware.Id) };

                if (currentHardware.Value.IsActivated)
                {
                    IsAvailable = true;
                    _hardware = currentHardware;

                    return;
                }
            }

            // Counted before any planned removal runs. With ActivatedLimit 1 and one active unit,
            // that unit is deactivated, unless it is the unit already being removed.
            var activatedHardware = Sale.HardwareList.FindAll(h => h.IsActivated);

            if (activatedHardware.Count == Sale.ActivatedLimit)
            {
                if (activatedHardware.Count > 1)
                    activatedHardware.Sort((x, y) => DateTime.Compare(x.UsageDate, y.UsageDate));

                var deactivateHardware = activatedHardware[0];

                // Reference comparison; both values come from Sale.HardwareList.
                if (removedHardware != deactivateHardware)
                    _operations.Add(new DeactivateHardwareSaleOperation { HardwareValue = new ResultValue<HardwareDescription>(deactivateHardware) });
            }

            // Activation is always planned last, after any removal, add and deactivation.
            _operations.Add(new ActivateHardwareSaleOperation { HardwareValue = currentHardware });

            IsAvailable = true;
            _hardware = currentHardware;
        }

        public bool ExecuteOperations()
        {
            var isOk = true;

            ErrorCode = ErrCode.None;

            foreach (var saleOperation in _operations)
            {
                saleOperation.User = User;
                saleOperation.Sale = Sale;

                Logger.Write(saleOperation.ToString());

                // Execution stops at the first failure and keeps that operation's ErrorCode; no
                // earlier step is reverted here.
                if (!saleOperation.Do())
                {
                    isOk = false;
                    ErrorCode = saleOperation.ErrorCode;

                    break;
                }
            }

            return isOk;
        }

        public License GetLicensesForThisAccessibility()
        {
            // Requires a DefineOperations call that ended with IsAvailable true.
            if (!IsAvailable)
                throw new ArgumentException("Can not download licenses (Is not available)");

            if (_hardware.Value == null)
                throw new ArgumentException("Can not download licenses (Hardware is undefined)");

	        ErrCode errorCode;

            var liscenseContent = UserAreaFunctions.Instance.DownloadLiscenseFiles(User.Login, User.PasswordHash, ProductVersion, Sale, _hardware.Value, out errorCode);
	        // The download's error code replaces any code left by planning or execution.
	        ErrorCode = errorCode;

            return liscenseContent;
        }

        public override string ToString()
        {
            // A sale at midnight shows the date only, otherwise the date with hours and minutes.
            var saleDate = Sale.SaleDate.TimeOfDay == TimeSpan.Zero ? Sale.SaleDate.ToString("dd.MM.yy") : Sale.SaleDate.ToString("dd.MM.yy HH:mm");
            var act = Sale.HardwareList.Where(h => h.IsActivated).FirstOrDefault();
            // Shows the first active unit's name, or "-" when none is active or it has no name.
            var actName = (act != null) && (act.Name != null) ? act.Name : "-"; 

            return string.Format("{0} - {1} [ {2} из {3} ; {4} ]", 
                Sale.ProductPackName, saleDate, Sale.HardwareList.Count, Sale.HardwareLimit, actName);
        }
    }
}
