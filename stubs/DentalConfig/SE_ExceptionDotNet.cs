// Stand-in for the maker's DentalConfig assembly, type DentalConfig.SE_ExceptionDotNet: a structured (native) exception raised inside the geometry kernel.
namespace DentalConfig;

public partial class SE_ExceptionDotNet : Exception
{
    public SE_ExceptionDotNet(uint code, string message = null) : base(message ?? "Structured exception 0x" + code.ToString("X8"))
    {
        Code = code;
    }

    public uint Code { get; }
}
