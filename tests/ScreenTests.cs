using System.Linq;
using System.Threading;
using Xunit;

/// <summary>Screen control, read-back and the picture-in-picture window, through a device stand-in.</summary>
[Collection("server")]
public class ScreenTests
{
    Client browser = Client.Browser;

    /// <summary>
    /// The server takes the selection from the selectType cookie, so the cookie is set before every
    /// command.
    /// </summary>
    string Send(string selectType, params string[] pairs)
    {
        browser.Cookie("selectType", selectType);
        var body = new System.Collections.Generic.List<string> { "cmd", "screencomcmd" };
        body.AddRange(pairs);
        return browser.Json(body.ToArray())["state"];
    }

    [Fact]
    public void ScreenComCmdAddressesEachSelection()
    {
        using (var wall = new Wall("wallA"))
        {
            // selectType 1 and 2 cover the whole 2x3 wall, 11 to 23. 0 takes one address from
            // "address", 100 takes a ";" list with one frame each, and 200 takes a from;to range
            // in "addressFrmTo".
            Assert.Equal("ok", Send("1", "cmmand", "W,SOURCE_Wall,05"));
            Assert.True(wall.Device.Saw("FB-02-11-23-21-05-AE"));
            Assert.Equal("ok", Send("0", "cmmand", "W,SOURCE_Wall,06", "address", "2-3"));
            Assert.True(wall.Device.Saw("FB-02-23-23-21-06-AE"));
            Assert.Equal("ok", Send("100", "cmmand", "W,SOURCE_Wall,07", "address", "1-1;2-2"));
            Assert.True(wall.Device.Saw("FB-02-11-11-21-07-AE"));
            Assert.True(wall.Device.Saw("FB-02-22-22-21-07-AE"));
            Assert.Equal("ok", Send("200", "cmmand", "W,SOURCE_Wall,08", "addressFrmTo", "1-2;2-3"));
            Assert.True(wall.Device.Saw("FB-02-12-23-21-08-AE"));
            Assert.Equal("ok", Send("2", "cmmand", "W,SOURCE_Wall,09"));
            Assert.True(wall.Device.Saw("FB-02-11-23-21-09-AE"));
            Assert.Equal("ok", Send("99", "cmmand", "N,POWER,00"));
            Assert.True(wall.Device.Saw("FB-03-11-FF-20-00-AE"));

            browser.Cookie("selectType", "1");
            // register sends the given frame, written without dashes, as it stands, whatever the
            // selection.
            Assert.Equal("ok", browser.Json("cmd", "register", "sn", "FB0211132104AE")["state"]);
            Assert.True(wall.Device.Saw("FB-02-11-13-21-04-AE"));
            browser.Cookie("selectType", "99");
            Assert.Equal("ok", browser.Json("cmd", "register", "sn", "FB0211132106AE")["state"]);
            Assert.True(wall.Device.Saw("FB-02-11-13-21-06-AE"));
        }
    }

    [Fact]
    public void GetScreenDataReadsEachValue()
    {
        using (var wall = new Wall("wallB"))
        {
            Send("1", "cmmand", "W,SOURCE_Wall,05");
            // Reads joined by ";" are answered with values joined by ";" in the same order.
            var ack = browser.Json("cmd", "getscreendata", "command", "R,POWER,00;R,SOURCE_Wall,00");
            Assert.Equal("ok", ack["state"]);
            Assert.Equal("00;05", ack["msg"]);
        }
        using (var mute = new Wall("wallMute", "1x1", "--matrix"))
        {
            var ack = browser.Json("cmd", "getscreendata", "command", "R,POWER,00");
            Assert.Equal("ng", ack["state"]);
            Assert.StartsWith("timeout", ack["msg"]);
        }
    }

    [Fact]
    public void PortThatCannotOpenAnswersNg()
    {
        using (var wall = new Wall("wallGone"))
        {
            // The port is made bad before the command, so the send itself fails.
            browser.Post("cmd", "editwallconfig", "wallname", "wallGone", "com", "/nonexistent/port", "hz", "9600");
            var ack = browser.Json("cmd", "screencomcmd", "cmmand", "W,SOURCE_Wall,05", "address", "1-1");
            Assert.Equal("ng", ack["state"]);
            Assert.False(string.IsNullOrEmpty(ack["msg"]));
        }
    }

    /// <summary>
    /// Sets the picture-in-picture window one value at a time over the whole-wall selection.
    /// </summary>
    void SetPip(string left, string width, string top, string height)
    {
        Send("1", "cmmand", "W,MANYOU_PIPHPos," + left);
        Send("1", "cmmand", "W,MANYOU_PIPHSize," + width);
        Send("1", "cmmand", "W,MANYOU_PIPVPos," + top);
        Send("1", "cmmand", "W,MANYOU_PIPVSize," + height);
    }

    [Fact]
    public void DragInitReadsWindowAsPercentages()
    {
        using (var wall = new Wall("wallPip"))
        {
            // Left 100 means against the right edge: a half-relative width is 54% of the wall.
            SetPip("64", "32", "00", "64");
            var ack = browser.Json("cmd", "dragInit");
            Assert.Equal("ok", ack["state"]);
            Assert.Equal("{\"leftPercent\":\"46\",\"topPercent\":\"0\",\"widthPercent\":\"54\",\"heightPercent\":\"100\"}", ack["msg"]);
        }
        // Left, top and width go unanswered; the height read that follows does not hide that.
        using (var mute = new Wall("wallPipMute", "1x1", "--wall 1x1 --mute 65,66,67"))
            Assert.Equal("ng", browser.Json("cmd", "dragInit")["state"]);
    }

    [Fact]
    public void DragWithoutReadBackSendsTheChosenPair()
    {
        using (var wall = new Wall("wallDrag"))
        {
            // "size" sends width (67) and height (68) only, while "drag" sends left (65) and top
            // (66). The codes follow the mute comment above.
            Assert.Equal("ok", browser.Json("cmd", "drag", "left", "0", "width", "32", "top", "0", "height", "32", "type", "size")["state"]);
            Assert.True(wall.Device.Saw("-67-"));
            Assert.True(wall.Device.Saw("-68-"));
            Assert.DoesNotContain("-65-", wall.Device.Log);
            Assert.Equal("ok", browser.Json("cmd", "drag", "left", "19", "width", "32", "top", "19", "height", "32", "type", "drag")["state"]);
            Assert.True(wall.Device.Saw("FB-03-11-FF-65-"));
            Assert.True(wall.Device.Saw("FB-03-11-FF-66-"));
        }
    }

    [Fact]
    public void DragWithReadBackReadsThenSetsAllFour()
    {
        using (var wall = new Wall("wallDragRb"))
        {
            SetPip("00", "64", "00", "64");
            ReadBack("1");
            try
            {
                Assert.Equal("ok", browser.Json("cmd", "drag", "left", "19", "width", "32", "top", "19", "height", "32", "type", "drag")["state"]);
            }
            finally
            {
                ReadBack("0");
            }
            foreach (string code in new[] { "65", "66", "67", "68" })
            {
                // With read-back on, each of the four values is read and then set.
                Assert.True(wall.Device.Saw("FB-01-11-FF-" + code + "-00-AE"));
                Assert.True(wall.Device.Saw("FB-03-11-FF-" + code + "-"));
            }
        }
    }

    /// <summary>
    /// Group 11, key3 switches read-back. Tests that set "1" set "0" again in finally, so later
    /// tests run without it.
    /// </summary>
    public static void ReadBack(string on)
    {
        Client.Browser.Post("cmd", "setting", "group", "11", "leng", "1", "key1", "key3", "val1", on);
    }

    [Fact]
    public void WatchdogReportsBootAfterPowerOnWithReadBack()
    {
        using (var mute = new Wall("wallDogMute", "1x1", "--matrix"))
        {
            // A poll that finds no answer is stopped; switching read-back on again polls anew.
            ReadBack("1");
            // The seven seconds let the poll started against the mute wall give up before a wall
            // that answers appears.
            ReadBack("0");
            Thread.Sleep(7000);
            using (var wall = new Wall("wallBoot", "1x1"))
            {
                ReadBack("1");
                try
                {
                    // Two rounds, so a second power-on must report boot again.
                    for (int round = 0; round < 2; round++)
                    {
                        Send("99", "cmmand", "N,POWER,01");
                        for (int i = 0; i < 50 && browser.Json("cmd", "bootStatus")["msg"] != "True"; i++)
                            Thread.Sleep(200);
                        Assert.Equal("True", browser.Json("cmd", "bootStatus")["msg"]);
                        // After the wait, idel answers "boot" once and then "ack".
                        Thread.Sleep(3500);
                        Assert.Equal("boot", browser.Json("cmd", "idel")["msg"]);
                        Assert.Equal("ack", browser.Json("cmd", "idel")["msg"]);
                        Send("99", "cmmand", "N,POWER,00");
                    }
                    // Pausing the idle timer keeps the session alive for the tests that follow.
                    browser.Post("cmd", "idelpause");
                }
                finally
                {
                    ReadBack("0");
                }
            }
        }
    }

    [Fact]
    public void AddressWizardStepsThroughAnsweringScreens()
    {
        using (var wall = new Wall("wallAddr"))
        {
            var ack = browser.Json("cmd", "screenaddrstart", "wallname", "wallAddr");
            // The wizard starts at 11. Next goes to 12, and pre goes back to 11.
            Assert.Equal("11", ack["msg"]);
            Assert.True(wall.Device.Saw("FB-03-11-11-22-01-AE"));
            Assert.Equal("12", browser.Json("cmd", "screenaddrnext", "wallname", "wallAddr")["msg"]);
            Assert.True(wall.Device.Saw("FB-02-11-11-23-01-AE"));
            Assert.Equal("11", browser.Json("cmd", "screenaddrpre", "wallname", "wallAddr")["msg"]);
            Assert.Equal("ok", browser.Json("cmd", "screenaddrstop", "wallname", "wallAddr")["state"]);

            ReadBack("1");
            try
            {
                Assert.Equal("11", browser.Json("cmd", "screenaddrstart", "wallname", "wallAddr")["msg"]);
                string last = null;
                // With read-back on, five steps from 11 reach 23 (12, 13, 21, 22, 23). The sixth
                // stays there, on the last screen of the 2x3 wall.
                for (int i = 0; i < 6; i++)
                    last = browser.Json("cmd", "screenaddrnext", "wallname", "wallAddr")["msg"];
                Assert.Equal("23", last);
                browser.Post("cmd", "screenaddrstop", "wallname", "wallAddr");
                // A wall that does not answer makes the start fail while read-back is on.
                using (new Wall("wallAddrMute", "1x1", "--matrix"))
                    Assert.Equal("ng", browser.Json("cmd", "screenaddrstart", "wallname", "wallAddrMute")["state"]);
            }
            finally
            {
                ReadBack("0");
            }
        }
    }

    [Fact]
    public void ScreenAddressesAreStoredAndUsedWhenSending()
    {
        using (var wall = new Wall("wallMap"))
        {
            browser.Post("cmd", "editscreenaddr", "info",
                "{\"Name\":\"wallMap\",\"Data\":[{\"x\":1,\"y\":1,\"addrX\":2,\"addrY\":2},{\"x\":2,\"y\":2,\"addrX\":1,\"addrY\":1}]}");
            var list = browser.Json("cmd", "screenaddrlist", "name", "wallMap")["Data"];
            Assert.Equal(2, list.Length);
            Assert.Equal(2, list[0]["addrX"]);
            // Position 1-1 was mapped to 2-2, so the frame carries 22.
            Send("0", "cmmand", "W,SOURCE_Wall,05", "address", "1-1");
            Assert.True(wall.Device.Saw("FB-02-22-22-21-05-AE"));
        }
    }

    [Fact]
    public void ScreenAddressEditsKeepToTheirPosition()
    {
        VWC.DBHelper.dbScreenAddr.AddOrEdit("{\"Name\":\"wallPos\",\"Data\":[{\"x\":1,\"y\":1,\"addrX\":1,\"addrY\":1},{\"x\":2,\"y\":1,\"addrX\":2,\"addrY\":1}]}");
        // An edit by JSON replaces only the positions it names, so the second position keeps
        // address 2.
        VWC.DBHelper.dbScreenAddr.AddOrEdit("{\"Name\":\"wallPos\",\"Data\":[{\"x\":1,\"y\":1,\"addrX\":3,\"addrY\":3}]}");
        // The positional overload adds a third entry, which sorts last.
        VWC.DBHelper.dbScreenAddr.AddOrEdit("wallPos", 1, 2, 4, 4);
        var list = VWC.DBHelper.dbScreenAddr.GetListObj("wallPos").OrderBy(a => a.Y).ThenBy(a => a.X);
        Assert.Equal(new[] { 3, 2, 4 }, list.Select(a => a.addrX));
        // This wall is not made through Wall, so its addresses are removed here.
        VWC.DBHelper.dbScreenAddr.Del("wallPos");
    }
}
