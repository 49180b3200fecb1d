using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void MenuShowsHubAfterConsent()
    {
        BootToHub();
        Assert.NotNull(FindButton("Btn_ИГРАТЬ"));
    }
}
