using InstGlobal.UserAuth;
using SupportLib.ServiceReference;

namespace SupportLib.SaleOperations;

public class DeactivateHardwareSaleOperation : ISaleOperation
{
    public User User { get; set; }
    public SaleDescription Sale { get; set; }
    public ResultValue<HardwareDescription> HardwareValue { get; set; }

    private ErrCode m_ErrCode;

    public int Cost => 10;
    public ErrCode ErrorCode => m_ErrCode;


    private void SetErrorCode(ErrCode ec)
    {
        m_ErrCode = ec;
    }

    public bool Do()
    {
        ErrCode ec;
        var result = UserAreaFunctions.Instance.SetHardwareActivateStatus(User.Login, User.PasswordHash, Sale, HardwareValue.Value, false, out ec);
        SetErrorCode(ec);
        return result;
    }

    public override string ToString()
    {
        return $"Деактивировать привязку железа ({HardwareValue?.ToString() ?? string.Empty}) для выполнения продажи.";
    }
}
