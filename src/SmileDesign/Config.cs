namespace EvreNor.SmileDesign;

/// <summary>
/// Missing class of this assembly: the smile design module's view of the program configuration.
/// </summary>
public class Config : EvreNor.Config
{
}
