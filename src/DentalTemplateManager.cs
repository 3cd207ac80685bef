/*
 * Declares an empty public class in the EvreNor namespace, with no fields or methods.
 */
using GalaSoft.MvvmLight.Messaging;

namespace EvreNor
{
    public class DentalTemplateManager
    {
    }
}
