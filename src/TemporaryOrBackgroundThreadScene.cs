/*
 * A Scene whose only change is reporting true for
 * IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public class TemporaryOrBackgroundThreadScene : Scene
    {
        public TemporaryOrBackgroundThreadScene() : base()
        {
        }

        public override bool IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown
        {
            get
            {
                return true;
            }
       }
    }
}
