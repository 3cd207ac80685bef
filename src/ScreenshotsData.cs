/*
 * Keeps a scene's screenshots in the order they were added, gives each a running id and notifies
 * listeners when one is added. It also keeps a footprint per screenshot id. A footprint records
 * which export targets the screenshot was part of at target generation, and when each generation
 * happened. UpdateScreenshotToExportTargetsAtTargetGeneration aligns the footprints with the
 * current screenshots for one set of targets. It also drops footprints of deleted screenshots that
 * no longer carry any other target. Settings and footprints are created on first access.
 */
using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable]
    public class ScreenshotsData
    {
        public delegate void OnScreenshotAddedEventHandler( object sender, ScreenshotItemInformation newScreenshot);

        /// <summary>
        /// The handler list is not serialized, so a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field:NonSerialized]
        public event OnScreenshotAddedEventHandler OnScreenshotAdded;

        private ScreenshotsSettings _screenshotsSettings;
        public ScreenshotsSettings ScreenshotsSettings
        {
            get
            {
                // The instance is created on first access, so callers never get null.
                if (_screenshotsSettings == null) _screenshotsSettings = new ScreenshotsSettings();
                return _screenshotsSettings;
            }
        }


        private Dictionary<int, ScreenshotFootprintAtTargetGeneration> _screenshotFootprintsAtTargetGeneration;
        public Dictionary<int, ScreenshotFootprintAtTargetGeneration> ScreenshotFootprintsAtTargetGeneration
        {
            get
            {
                if (_screenshotFootprintsAtTargetGeneration == null) _screenshotFootprintsAtTargetGeneration = new Dictionary<int, ScreenshotFootprintAtTargetGeneration>();
                return _screenshotFootprintsAtTargetGeneration;
            }
        }

        public List<ScreenshotItemInformation> Screenshots { get; } = new List<ScreenshotItemInformation>();

        public void AddScreenshot(ScreenshotItemInformation screenshot)
        {
            // Each read of NextScreenshotId uses up one id. Ids start at 0 and rise by one per
            // read, and any other read of the property also skips a number.
            screenshot.Id = NextScreenshotId;
            this.Screenshots.Add(screenshot);
            OnScreenshotAdded?.Invoke(this, screenshot);
        }

        public bool HasScreenshotsForGivenExportTarget( ScreenshotItemInformation.ScreenshotExportTargets targets )
        {
            if (Screenshots == null || Screenshots.Count == 0)
                return false;
        
            // HasFlag is true only when every bit of targets is set on the item, so a combined
            // value needs all of them. A value of 0 matches any screenshot.
            return Screenshots.Exists(item => item.ExportTargets.HasFlag(targets));
        }

        /// <summary>
        /// Nothing in this class lowers the counter, so removed screenshots never give their ids
        /// back.
        /// </summary>
        private int _nextScreenshotId=0;
        public int NextScreenshotId { get { return _nextScreenshotId++; } }

        public void UpdateScreenshotToExportTargetsAtTargetGeneration( ScreenshotItemInformation.ScreenshotExportTargets exportTargetsToUpdate)
        {
            // An empty target set changes nothing and does not even prune footprints.
            if (exportTargetsToUpdate == 0) return;

            foreach( var screenshot in Screenshots)
            {
                // HasFlag with a combined value means "has all of these bits".
                if( ScreenshotFootprintsAtTargetGeneration.ContainsKey(screenshot.Id))
                {
                    // The footprint holds all updated targets but the screenshot no longer does,
                    // so those bits are cleared. Example: updating A|B for a screenshot now tagged
                    // only A turns a footprint of A|B into 0, and the entry is kept.
                    if( ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets.HasFlag(exportTargetsToUpdate) && !screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
                    {
                        // Changes made through the indexer persist, which means the footprint type
                        // is a reference type.
                        ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets &= ~exportTargetsToUpdate;
                    }
                    else if( !ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets.HasFlag(exportTargetsToUpdate) && screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
                    {
                        ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets |= exportTargetsToUpdate;
                    }
                }
                else if( screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
                {
                    var value = new ScreenshotFootprintAtTargetGeneration();
                    value.ExportTargets = exportTargetsToUpdate;
                    ScreenshotFootprintsAtTargetGeneration.Add(screenshot.Id, value);
                }

                if( ScreenshotFootprintsAtTargetGeneration.ContainsKey( screenshot.Id ))
                {
                    // The time is keyed by the whole exportTargetsToUpdate value. Updating A and
                    // updating A|B therefore stamp separate entries.
                    if (ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration != null)
                    {
                        if (ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.ContainsKey(exportTargetsToUpdate))
                            ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration[exportTargetsToUpdate] = DateTime.Now;
                        else
                            ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.Add(exportTargetsToUpdate, DateTime.Now);
                    }
                    else
                    {
                        ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration = new();
                        ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.Add(exportTargetsToUpdate, DateTime.Now);
                    }
                }
            }

            // handle removed items
            var removedList = new List<KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>>();
            // Removals are collected first, because removing from a Dictionary while enumerating
            // it throws.
            foreach( var kvp in ScreenshotFootprintsAtTargetGeneration)
            {
                if (!Screenshots.Exists(sii => sii.Id == kvp.Key))
                {
                    // Example: a deleted screenshot's footprint of A|B gives B when updating A, so
                    // it is kept unchanged. Updating A|B gives 0, so it is removed.
                    removedList.Add(new KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>(kvp.Key, kvp.Value.ExportTargets & ~exportTargetsToUpdate));
                }
            }

            var removeFromFootprint = new List<KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>>();
            foreach( var i in removedList)
            {
                if( i.Value == 0 )
                {
                    removeFromFootprint.Add(i);
                }
            }
            foreach( var item in removeFromFootprint)
            {
                ScreenshotFootprintsAtTargetGeneration.Remove(item.Key);
            }
            
        }
    }
}
