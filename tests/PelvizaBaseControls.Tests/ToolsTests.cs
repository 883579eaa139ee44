using Xunit;

namespace PelvizaBaseControls.Tests;

public class ToolsTests
{
    [Fact]
    public void Placeholder() => Assert.True(true);
}
