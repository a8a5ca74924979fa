/*
 * Enumerates commands with implicit values in declaration order: Next is 0, Finish 11 and None 12,
 * so default(InstallerServiceCommand) is Next, not None.
 */
using SupportLib;
using SupportLib.DemoService;
using SupportLib.SaleOperations;
using SupportLib.ServiceReference;

namespace SupportLib.Services
{
	public enum InstallerServiceCommand
	{
		Next,
		ChooseAllProducts,
		InsertPath,
		InsertEmail,
		InsertPassword,
		Authorize,
		WriteLicence,
		SelectLicenceAutomaticaly,
		SelectLicenceComplete,
		NotAllowToRun,
		SkipTest,
		Finish,
		None
	}
}
