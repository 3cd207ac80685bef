// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.KeywordAndDisplayInformation.
namespace DentalConfig.GenericLibrary;

// The keyword that identifies one level of a library entry, with the text shown for it.
public partial struct KeywordAndDisplayInformation : IEquatable<KeywordAndDisplayInformation>
{
    public KeywordAndDisplayInformation(string keyword, string displayInformation)
    {
        Keyword = keyword;
        DisplayInformation = displayInformation;
    }

    public string Keyword { get; }
    public string DisplayInformation { get; }

    public bool Equals(KeywordAndDisplayInformation other) => Keyword == other.Keyword && DisplayInformation == other.DisplayInformation;
    public override bool Equals(object obj) => obj is KeywordAndDisplayInformation other && Equals(other);
    public override int GetHashCode() => ((Keyword?.GetHashCode() ?? 0) * 397) ^ (DisplayInformation?.GetHashCode() ?? 0);
    public static bool operator ==(KeywordAndDisplayInformation a, KeywordAndDisplayInformation b) => a.Equals(b);
    public static bool operator !=(KeywordAndDisplayInformation a, KeywordAndDisplayInformation b) => !a.Equals(b);
    public override string ToString() => DisplayInformation ?? Keyword ?? "";
}
