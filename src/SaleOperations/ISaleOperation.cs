/*
 * Contract for an operation on a User and Sale: Do reports success as a bool, and Cost and
 * ErrorCode are read-only.
 */
using InstGlobal.UserAuth;

namespace SupportLib.SaleOperations
{
	public interface ISaleOperation
	{
		User User
		{
			get;
			set;
		}

		SaleDescription Sale
		{
			get;
			set;
		}

		int Cost
		{
			get;
		}

		ErrCode ErrorCode
		{
			get;
		}

		bool Do();
	}
}
