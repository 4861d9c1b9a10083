using System.Threading;
using Xunit;

[Collection("server")]
public class SessionTests
{
    Client browser = Client.Browser;

    [Fact]
    public void LoginAnswersEachCase()
    {
        Assert.Equal("ok", browser.Login()["state"]);
        Assert.Equal("系统管理员@admin", browser.Json("cmd", "title")["msg"]);
        Assert.Equal("错误的用户名或者密码", browser.Login("admin", "wrong")["msg"]);

        var other = new Client();
        // Only one session is allowed at a time. While admin is logged in, a second client is
        // refused and its commands answer "ng".
        Assert.Equal("已经有用户登录", other.Json("cmd", "login", "id", "admin", "pwd", "admin")["msg"]);
        var refused = other.Json("cmd", "title");
        Assert.Equal("ng", refused["state"]);
        Assert.Equal("错误的请求", refused["msg"]);
    }

    [Fact]
    public void LogoutEndsTheSession()
    {
        browser.Login();
        browser.Post("cmd", "logout");
        Assert.Equal("ng", browser.Json("cmd", "title")["state"]);
    }

    [Fact]
    public void IdleTimerEndsTheSessionUnlessPaused()
    {
        // Logging in without idelpause leaves the idle timer running. 11 s is past its limit,
        // while 7 s after Login, which pauses the timer, is not.
        browser.Json("cmd", "login", "id", "admin", "pwd", "admin");
        Assert.Equal("ack", browser.Json("cmd", "idel")["msg"]);
        Thread.Sleep(11000);
        Assert.Equal("ng", browser.Json("cmd", "title")["state"]);

        browser.Login();
        Thread.Sleep(7000);
        Assert.Equal("ok", browser.Json("cmd", "title")["state"]);
    }

    [Fact]
    public void MenuListFollowsTheUsersGroup()
    {
        browser.Login();
        Assert.Equal(6, browser.Json("cmd", "menulist")["Data"].Length);
        // Group G03 sees two menu items, and with the mobile cookie only the control page.
        browser.Post("cmd", "adduser", "id", "op", "pwd", "op", "group", "G03");
        browser.Post("cmd", "logout");
        browser.Login("op", "op");
        var menu = browser.Json("cmd", "menulist")["Data"];
        Assert.Equal(2, menu.Length);
        Assert.Equal("控制", menu[0]["Name"]);
        Assert.Equal("plans.html", menu[1]["Url"]);
        browser.Cookie("mobile", "true");
        menu = browser.Json("cmd", "menulist")["Data"];
        browser.Cookie("mobile", "false");
        Assert.Equal(1, menu.Length);
        Assert.Equal("control.html", menu[0]["Url"]);
        // Logging back in as admin allows op to be removed for later tests.
        browser.Post("cmd", "logout");
        browser.Login();
        browser.Post("cmd", "deluser", "id", "op");
    }
}
