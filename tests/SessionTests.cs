using Xunit;

[Collection("server")]
public class SessionTests
{
    Client browser = Client.Browser;

    [Fact]
    public void LoginThenTitle()
    {
        Assert.Equal("ok", browser.Login()["state"]);
        Assert.Equal("系统管理员@admin", browser.Json("cmd", "title")["msg"]);
    }
}
