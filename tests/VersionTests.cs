using Xunit;

public class VersionTests
{
    [Fact]
    public void VersionIs0210()
    {
        Assert.Equal(new System.Version(0, 2, 1, 0), VersionLib.Version.GetVersion);
    }
}
