namespace SupportLib.SaleOperations;

public class ResultValue<T>
{
    public ResultValue()
    {

    }

    public ResultValue(T value)
    {
        Value = value;
    }

    public T Value { get; set; }

    public override string ToString()
    {
        return !Equals(Value, default(T)) ? Value.ToString() : "none";
    }
}
