using BravaNia;
using Xunit;

namespace EvreNor.Tests;

public class ScannerGuessTests
{
    [Fact]
    public void RuleOrderDecidesBetweenLines()
    {
        var result = new ScannerFromMeshFileDeterminator().Identify(new[] { "# Medit export", "3Shape" });
        Assert.Equal("3Shape", result.Name);
    }

    [Fact]
    public void LinesWithoutVendorInformationAreTold()
    {
        var determinator = new ScannerFromMeshFileDeterminator();
        Assert.Same(ScannerFromMeshFileDeterminator.Result.NoVendorInfo, determinator.Identify(new[] { "solid ascii", "# ;_ " }));
        Assert.Same(ScannerFromMeshFileDeterminator.Result.Unknown, determinator.Identify(new[] { "meditLabTest" }, true, false));
        Assert.Throws<ArgumentNullException>(() => determinator.Identify(null));
    }
}
