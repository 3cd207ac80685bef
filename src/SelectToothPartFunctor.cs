/*
 * Predicate that decides, for one tooth part, whether it matches.
 */
namespace EvreNor
{
    public delegate bool SelectToothPartFunctor(ToothPart tp);
}
