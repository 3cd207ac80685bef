/*
 * Exception carrying the number of the tooth it concerns. The number is given directly or read
 * from a tooth part's tooth, and is -1 when that part has no tooth.
 */
using System;

namespace EvreNor.Midas.Exceptions;

public class ToothException : Exception
{
    protected const int FallbackToothNumber = -1;

    public int ToothNumber { get; private init; }

    public ToothException(int toothNumber, string message = "") : base(message)
    {
        ToothNumber = toothNumber;
    }

    public ToothException(ToothPart toothPart, string message = "") : base(message)
    {
        ToothNumber = toothPart.Tooth?.ToothNumber ?? FallbackToothNumber;
    }
}
