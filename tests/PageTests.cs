using System.Linq;
using Xunit;

/// <summary>The web files: login page, pages from the menu, translation, mobile pages, refusal.</summary>
[Collection("server")]
public class PageTests
{
    Client browser = Client.Browser;

    [Fact]
    public void LoginPageIsServedAtTheRoot()
    {
        // A new Client has no cookies, so this is what a visitor who has not logged in gets.
        Assert.Contains("name=\"pwd\"", new Client().Send("GET", "", null));
        Assert.Contains("function post(", new Client().Send("GET", "pages/vwc.js", null));
    }

    [Fact]
    public void PageWithoutLoginIsRefusedAndSentToTheRoot()
    {
        string page = new Client().Send("GET", "pages/users.html", null);
        // The refusal is a page that sends the top window to the root, not an error status.
        Assert.Contains("window.top.location = '/'", page);
        Assert.DoesNotContain("adduser", page);
    }

    [Fact]
    public void EveryMenuPageOpensWithItsForms()
    {
        browser.Login();
        foreach (dynamic item in browser.Json("cmd", "menulist")["Data"])
            Assert.Contains("forms(\"", browser.Send("GET", "pages/" + item["Url"], null));
        Assert.Contains("menu()", browser.Send("GET", "pages/test.html", null));
        // A missing page answers 500, not 404. GetResponse throws WebException for it.
        var missing = Assert.Throws<System.Net.WebException>(() => browser.Send("GET", "pages/none.html", null));
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, ((System.Net.HttpWebResponse)missing.Response).StatusCode);
    }

    [Fact]
    public void PagesAreTranslatedWhenTheLanguageIsEnglish()
    {
        browser.Login();
        try
        {
            string page = browser.Send("GET", "pages/users.html?lang=en", null);
            Assert.Contains("<h3>Users</h3>", page);
            Assert.Equal("Administrator@admin", browser.Json("cmd", "title")["msg"]);
        }
        finally
        {
            // The chosen language persists across requests, so Chinese is restored here.
            // SessionTests expects the Chinese title.
            browser.Send("GET", "?lang=zh", null);
        }
        Assert.Contains("<h3>用户管理</h3>", browser.Send("GET", "pages/users.html", null));
    }

    [Fact]
    public void MobileCookieServesTheMobilePages()
    {
        browser.Login();
        browser.Cookie("mobile", "true");
        try
        {
            Assert.Contains("N,POWER,00", browser.Send("GET", "pages/control.html", null));
        }
        finally
        {
            // Mobile pages keep being served until the cookie is reset.
            browser.Cookie("mobile", "false");
        }
        Assert.Contains("getscreendata", browser.Send("GET", "pages/control.html", null));
    }
}
