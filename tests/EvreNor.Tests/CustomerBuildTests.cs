/*
 * Reads the application settings, then expects the viewer and the base layer to report one
 * customer ID, with trace asserts off.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;
using Xunit;

namespace EvreNor.Tests;

public class CustomerBuildTests
{
    [Fact]
    public void ProgramStartsAsTheCustomerBuildTheViewerReports()
    {
        _ = Config.ApplicationSettings;
        Assert.Equal(Viewer.CustomerID, AsyncAwaitHelperBase.CustomerID);
        Assert.False(UIWindowsMessagingService.TraceAssertEnabled);
    }
}
