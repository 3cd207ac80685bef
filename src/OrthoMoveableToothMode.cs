namespace EvreNor
{
    public enum OrthoMoveableToothMode
    {
        /// <summary>
        /// The sign sets movability, and magnitude 2 is absolute: never moved or must be moved.
        /// </summary>
        NotMoveableAtAll = -2,
        NotMovableByDefault = -1,
        Default = 0,
        MovableByDefault = 1,
        MustBeMoved = 2, // mostly caused by happening in LoadToothModelForceUsingPonticMode
    }
}
