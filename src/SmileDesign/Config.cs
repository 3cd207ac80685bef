// Missing class of this assembly: the smile design module's view of the program configuration.
namespace EvreNor.SmileDesign;

public class Config : EvreNor.Config
{
    // BeforeAfterSplitter calls Config.ConfigBase.Translation from this namespace.
    public abstract class ConfigBase : DentalConfig.ConfigBase
    {
    }
}
