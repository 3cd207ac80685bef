// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorSettingsXML+articulator: one articulator with its
// left and right joint parameters (name/value pairs).
using System.Reflection;
using System.Xml.Serialization;

namespace DentalBaseDotNet;

public partial class ArticulatorSettingsXML
{
    [Serializable]
    public partial class articulator
    {
        public side left { get; set; }
        public side right { get; set; }

        [Serializable]
        public class side
        {
            [XmlElement("param")] public List<param> parameters { get; set; } = new List<param>();
        }
        [Serializable]
        public class param
        {
            [XmlAttribute] public string name { get; set; }
            [XmlAttribute] public double value { get; set; } = double.NaN;
        }

        // Writes the joint values into the settings object: a parameter "X" of the left side goes to the settings
        // member "XLeftParam" (its Value) or "XLeft"; likewise for the right side. Returns how many values were set.
        public int OverrideSettings(object settings)
        {
            if (settings == null) return 0;
            int n = 0;
            foreach (var (s, suffix) in new[] { (left, "Left"), (right, "Right") })
                foreach (var p in s?.parameters ?? new List<param>())
                    if (!double.IsNaN(p.value) && !string.IsNullOrEmpty(p.name) && SetValue(settings, p.name + suffix, p.value)) n++;
            return n;
        }

        private static bool SetValue(object target, string name, double value)
        {
            const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var t = target.GetType();
            object holder = t.GetField(name + "Param", F)?.GetValue(target) ?? t.GetProperty(name + "Param", F)?.GetValue(target);
            if (holder != null)
            {
                var ht = holder.GetType();
                var vf = ht.GetField("Value", F); var vp = ht.GetProperty("Value", F);
                if (vf != null) { vf.SetValue(holder, Convert.ChangeType(value, vf.FieldType)); return true; }
                if (vp != null && vp.CanWrite) { vp.SetValue(holder, Convert.ChangeType(value, vp.PropertyType)); return true; }
            }
            var f = t.GetField(name, F);
            if (f != null) { f.SetValue(target, Convert.ChangeType(value, Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType)); return true; }
            var pr = t.GetProperty(name, F);
            if (pr != null && pr.CanWrite) { pr.SetValue(target, Convert.ChangeType(value, Nullable.GetUnderlyingType(pr.PropertyType) ?? pr.PropertyType)); return true; }
            return false;
        }
    }
}
