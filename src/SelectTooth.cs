namespace EvreNor
{
    /// <summary>
    /// Function to select a tooth part
    /// </summary>
    /// <param name="tp">part to check if it should be selected.</param>
    /// <returns><c>true</c> if part should be selected, <c>false</c> otherwise.</returns>
    public delegate bool SelectToothPartFunctor(ToothPart tp);
}
