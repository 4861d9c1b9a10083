using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

/// <summary>The jobs that store and list: users, walls, hosts, settings, matrix routes, plans, timed tasks.</summary>
[Collection("server")]
public class StorageTests
{
    Client browser = Client.Browser;

    /// <summary>
    /// xUnit builds the class anew for every test, so each test starts logged in.
    /// </summary>
    public StorageTests()
    {
        browser.Login();
    }

    static string[] Ids(dynamic data, string key)
    {
        // Reads one string field from each element of a JSON array; a field that is not a string
        // throws.
        return ((object[])data).Select(o => (string)((dynamic)o)[key]).ToArray();
    }

    [Fact]
    public void UsersAreAddedEditedAndDeleted()
    {
        // Each change answers with the whole list, which the asserts search.
        Assert.Contains("u1", Ids(browser.Json("cmd", "adduser", "id", "u1", "pwd", "p1", "group", "G02")["Data"], "Id"));
        Assert.Contains("已经存在", browser.Json("cmd", "adduser", "id", "u1", "pwd", "p1", "group", "G02")["msg"]);
        var users = browser.Json("cmd", "edituser", "id", "u1", "pwd", "p2", "group", "G03")["Data"];
        dynamic u1 = ((object[])users).Cast<dynamic>().Single(u => u["Id"] == "u1");
        Assert.Equal("G03", u1["Group"]);
        Assert.Equal("p2", u1["Password"]);
        Assert.Contains("u1", Ids(browser.Json("cmd", "userlist")["Data"], "Id"));
        Assert.DoesNotContain("u1", Ids(browser.Json("cmd", "deluser", "id", "u1")["Data"], "Id"));
        Assert.Contains("不存在", browser.Json("cmd", "edituser", "id", "u1", "pwd", "p", "group", "G01")["msg"]);
        Assert.Contains("不存在", browser.Json("cmd", "deluser", "id", "u1")["msg"]);
    }

    [Fact]
    public void WallSettingsPortsAndGroups()
    {
        var walls = browser.Json("cmd", "addwallsetting", "wallname", "w1", "screenX", "3", "screenY", "2",
            "LScreenX", "1", "LScreenY", "2", "RScreenX", "3", "RScreenY", "4")["Data"];
        dynamic w1 = ((object[])walls).Cast<dynamic>().Single(w => w["WallName"] == "w1");
        // LScreenX/Y and RScreenX/Y come back as the strings LX/LY and RX/RY.
        Assert.Equal("2", w1["LY"]);
        Assert.Equal("3", w1["RX"]);
        // A second add under the same name is refused even with only the name given.
        Assert.Contains("已经存在", browser.Json("cmd", "addwallsetting", "wallname", "w1")["msg"]);

        walls = browser.Json("cmd", "editwallsetting", "wallname", "w1", "screenX", "4", "screenY", "2",
            "LScreenX", "5", "LScreenY", "6", "RScreenX", "7", "RScreenY", "8")["Data"];
        w1 = ((object[])walls).Cast<dynamic>().Single(w => w["WallName"] == "w1");
        Assert.Equal("4", w1["X"]);
        Assert.Equal("5", w1["LX"]);
        Assert.Equal("8", w1["RY"]);

        walls = browser.Json("cmd", "editwallconfig", "wallname", "w1", "com", "/dev/null-port", "hz", "19200")["Data"];
        w1 = ((object[])walls).Cast<dynamic>().Single(w => w["WallName"] == "w1");
        Assert.Equal("/dev/null-port", w1["Port"]);
        // Hz comes back as a number, while Port comes back as given.
        Assert.Equal(19200, w1["Hz"]);
        Assert.Contains("w1 /dev/null-port", browser.Json("cmd", "systeminfo")["msg"]);
        Assert.Contains("w2", Ids(browser.Json("cmd", "addwallconfig", "wallname", "w2", "com", "/dev/null-port", "hz", "9600")["Data"], "WallName"));
        Assert.DoesNotContain("w2", Ids(browser.Json("cmd", "delwallconfig", "wallname", "w2", "com", "", "hz", "9600")["Data"], "WallName"));

        Assert.Contains("g1", Ids(browser.Json("cmd", "addwallgroup", "wallname", "g1", "walls", "w1@")["Data"], "WallName"));
        var groups = browser.Json("cmd", "editwallgroup", "wallname", "g1", "walls", "w1@w2@")["Data"];
        // The member list is stored as given, with "@" after each name, under GroupId.
        Assert.Contains("w1@w2@", Ids(groups, "GroupId"));
        Assert.Equal("ok", browser.Json("cmd", "wallgroupcontroled", "name", "g1", "checked", "true")["state"]);
        dynamic g1 = ((object[])browser.Json("cmd", "wallgrouplist")["Data"]).Cast<dynamic>().Single(g => g["WallName"] == "g1");
        Assert.True(g1["Controled"]);
        Assert.DoesNotContain("g1", Ids(browser.Json("cmd", "delwallgroup", "wallname", "g1")["Data"], "WallName"));

        Assert.DoesNotContain("w1", Ids(browser.Json("cmd", "delwallsetting", "wallname", "w1")["Data"], "WallName"));
        // Deleting the wall also drops its port line from systeminfo. The trailing space keeps
        // longer names from matching.
        Assert.DoesNotContain("w1 ", browser.Json("cmd", "systeminfo")["msg"]);
        Assert.Contains("不存在", browser.Json("cmd", "editwallsetting", "wallname", "w1")["msg"]);
    }

    [Fact]
    public void HostConfigStoresThePort()
    {
        // edithost rewrites Config.ini, so its text is kept and put back afterwards.
        string ini = File.ReadAllText("Config.ini");
        try
        {
            Assert.Equal("8080", browser.Json("cmd", "hostconfiglist")["Data"][0]["Port"]);
            Assert.Equal("8081", browser.Json("cmd", "edithost", "ip", "", "port", "8081")["Data"][0]["Port"]);
            Assert.Contains("port=8081", File.ReadAllText("Config.ini"));
        }
        finally
        {
            browser.Post("cmd", "edithost", "ip", "", "port", "8080");
            File.WriteAllText("Config.ini", ini);
        }
    }

    [Fact]
    public void SettingsAreSetListedAndDeleted()
    {
        // leng gives the number of pairs. A missing key2 is stored under the name "key2".
        var list = browser.Json("cmd", "setting", "group", "a@b@c", "leng", "2", "key1", "k1", "val1", "v1", "val2", "v2")["Data"];
        Assert.Equal(new[] { "k1", "key2" }, Ids(list, "Key"));
        Assert.Equal(new[] { "v1", "v2" }, Ids(browser.Json("cmd", "settinglist", "group", "a@b@c")["Data"], "Val"));
        Assert.Equal(new[] { "key2" }, Ids(browser.Json("cmd", "delsetting", "group", "a@b@c", "key1", "k1")["Data"], "Key"));
        browser.Post("cmd", "setting", "group", "a@b@d", "leng", "1", "key1", "k", "val1", "v");
        // like=1 matches groups starting with the given text. delsetting without a key removes the
        // whole group.
        Assert.Equal(new[] { "a@b@c", "a@b@d" }, Ids(browser.Json("cmd", "settinglist", "group", "a@b@", "like", "1")["Data"], "Group"));
        Assert.Equal(new[] { "a@b@d" }, Ids(browser.Json("cmd", "delsetting", "group", "a@b@c")["Data"], "Group"));

        // Group 11's key3 is the read-back switch that ScreenTests.ReadBack sets, and it starts at
        // "0".
        Assert.Equal("0", browser.Json("cmd", "settinglist", "group", "11")["Data"][0]["Val"]);
        Assert.Equal("key3", browser.Json("cmd", "settingitemslist", "group", "11")["Data"][0]["Key"]);
        Assert.Equal(new object[] { "Screen" }, browser.Json("cmd", "protocollist")["Data"]);
        Assert.Equal("Screen", browser.Json("cmd", "setting", "group", "7", "leng", "1", "key1", "settinglist", "val1", "Screen")["Data"][0]["Val"]);
    }

    [Fact]
    public void MatrixRoutesAndDevicesAreStored()
    {
        Assert.Equal(new object[] { "Generic" }, browser.Json("cmd", "matrixfactorylist")["Data"]);
        browser.Post("cmd", "matrixsetting", "factory", "Generic", "name", "m1", "channelinput", "1", "channeloutput", "2");
        // A second route for the same name is added, not replaced.
        var routes = browser.Json("cmd", "matrixsetting", "factory", "Generic", "name", "m1", "channelinput", "3", "channeloutput", "4")["Data"];
        Assert.Equal(new[] { "1", "3" }, Ids(routes, "ChannelInput"));
        Assert.Equal(new[] { "m1" }, Ids(browser.Json("cmd", "matrixonefactorylist", "factory", "Generic")["Data"], "Name"));
        Assert.Contains("m1", Ids(browser.Json("cmd", "matrixallname")["Data"], "Name"));
        // A route is deleted by its input and output pair.
        Assert.Equal(new[] { "3" }, Ids(browser.Json("cmd", "matrixdelsetting", "factory", "Generic", "name", "m1", "channelinput", "1", "channeloutput", "2")["Data"], "ChannelInput"));
        Assert.Equal(new[] { "4" }, Ids(browser.Json("cmd", "matrixonenamelist", "factory", "Generic", "name", "m1")["Data"], "ChannelOutput"));
        // matrixlist is empty only if DeviceJobTests has deleted its own mx.
        Assert.Empty(browser.Json("cmd", "matrixdelonename", "factory", "Generic", "name", "m1")["Data"]);
        Assert.Empty(browser.Json("cmd", "matrixlist")["Data"]);
    }

    [Fact]
    public void PlansAreStored()
    {
        Assert.Contains("p1", Ids(browser.Json("cmd", "adddoit", "code", "p1", "name", "n1", "comment", "c1")["Data"], "Code"));
        Assert.Contains("已经存在", browser.Json("cmd", "adddoit", "code", "p1", "name", "n1")["msg"]);
        Assert.Contains("n2", Ids(browser.Json("cmd", "editdoit", "code", "p1", "name", "n2", "comment", "c2")["Data"], "Name"));
        Assert.Contains("p1", Ids(browser.Json("cmd", "doitlist")["Data"], "Code"));
        Assert.DoesNotContain("p1", Ids(browser.Json("cmd", "deldoit", "code", "p1")["Data"], "Code"));
        Assert.Contains("不存在", browser.Json("cmd", "deldoit", "code", "p1")["msg"]);
    }

    [Fact]
    public void TimedTasksAreStored()
    {
        string time = "2030-01-02 03:04:05";
        var tasks = browser.Json("cmd", "adddoitwithtimer", "type", "0", "name", "开机", "time", time, "loop", "4")["Data"];
        dynamic task = ((object[])tasks).Cast<dynamic>().Single(t => t["ActionName"] == "开机");
        Assert.Equal(4, task["loop"]);
        Assert.Contains("已经存在", browser.Json("cmd", "adddoitwithtimer", "type", "0", "name", "开机", "time", time, "loop", "4")["msg"]);
        // Edits find the task by name and time, and change its type and loop.
        tasks = browser.Json("cmd", "editdoitwithtimer", "type", "1", "name", "开机", "time", time, "loop", "5")["Data"];
        Assert.Equal(5, ((object[])tasks).Cast<dynamic>().Single(t => t["ActionName"] == "开机")["loop"]);
        // Single holds only while other tests delete their timed tasks.
        Assert.Single(browser.Json("cmd", "doitwithtimerlist")["Data"]);
        Assert.Empty(browser.Json("cmd", "deldoitwithtimer", "name", "开机", "time", time, "loop", "5")["Data"]);
        Assert.Contains("不存在", browser.Json("cmd", "deldoitwithtimer", "name", "开机", "time", time, "loop", "5")["msg"]);
    }

    [Fact]
    public void StartupWritesAndRemovesTheRunEntry()
    {
        const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        Assert.Equal("ok", browser.Json("cmd", "startup", "status", "true")["state"]);
        // The value is read from the HKLM Run key under the name VWC.
        Assert.EndsWith("VWC.exe", (string)Registry.LocalMachine.OpenSubKey(run).GetValue("VWC"));
        browser.Post("cmd", "startup", "status", "false");
        Assert.Null(Registry.LocalMachine.OpenSubKey(run).GetValue("VWC"));
    }
}
