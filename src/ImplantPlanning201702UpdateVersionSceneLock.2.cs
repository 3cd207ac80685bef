using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Once we restored a edentulous-jaw implant planning cases we need a locking
    /// mechanism to deter the user from continuing to edit the implant plan.
    /// The ImplantPlanning201702UpdateVersionSceneLock marks that we are dealing
    /// with an older scene, so that the user can be told why he cannot continue
    /// to edit the dual jaw planning case.
    /// </summary>
    [Serializable]
    public class ImplantPlanning201702UpdateVersionSceneLock
    {
        /// <summary>
        /// dummyParam only to deserialization old projects.
        /// </summary>
        public int dummyParam;
    }
}
