using InstGlobal.UserAuth;
using SupportLib.ServiceReference;

namespace SupportLib.SaleOperations;

public class AddHardwareSaleOperation : ISaleOperation
{
    private readonly ResultValue<HardwareDescription> m_AddedHardware = new ResultValue<HardwareDescription>();
    public User User { get; set; }
    public SaleDescription Sale { get; set; }
    public string Base64HardwareFile { get; set; }
    public string ComputerName { get; set; }
    public ResultValue<HardwareDescription> AddedHardware => m_AddedHardware;

    public int Cost => 50;
    public ErrCode ErrorCode => m_ErrorCode;

    private ErrCode m_ErrorCode;

    private void SetErrorCode(ErrCode ec)
    {
        m_ErrorCode = ec;
    }

    public bool Do()
    {
        ErrCode ec;
        m_AddedHardware.Value = UserAreaFunctions.Instance.AddHardware(User.Login, User.PasswordHash, Sale, Base64HardwareFile, ComputerName, out ec);
        SetErrorCode(ec);
        return AddedHardware.Value != null;
    }

    public override string ToString()
    {
        return $"Добавить железо '{ComputerName ?? string.Empty}' для выполнения продажи.";
    }
}
