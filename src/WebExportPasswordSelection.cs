/*
 * None is 0 and the rest count up: DontUsePassword is 1 and UseCustomPassword 3.
 */
namespace EvreNor;


public enum WebExportPasswordSelection
{
    None = 0,
    DontUsePassword,
    UseDefaultPassword,
    UseCustomPassword
}
