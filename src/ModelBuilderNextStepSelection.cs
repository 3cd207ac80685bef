/*
 * Choice between a quick and a custom next model builder step.
 */
namespace EvreNor
{
    public enum ModelBuilderNextStepSelection
    {
        Quick = 0,
        Custom = 1,
    }
}
