/*
 * Serializable type holding one public integer field and no behavior.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public class ImplantPlanning201702UpdateVersionSceneLock
    {
        public int dummyParam;
    }
}
