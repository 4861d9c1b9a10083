using System;
using System.Threading;
using Xunit;

/// <summary>Matrix routes, plans and the timed-task runner, through the device stand-in.</summary>
[Collection("server")]
public class DeviceJobTests
{
    /// <summary>
    /// Every test shares this one browser and its cookies; the "server" collection keeps these
    /// tests from running at the same time.
    /// </summary>
    Client browser = Client.Browser;

    [Fact]
    public void ControledMatrixGetsItsRoutes()
    {
        using (var matrix = new Device("matrix", "--matrix"))
        using (var moved = new Device("matrix2", "--matrix"))
        {
            browser.Login();
            browser.Post("cmd", "matrixsetting", "factory", "Generic", "name", "mx", "channelinput", "1", "channeloutput", "2");
            browser.Post("cmd", "editmatrixcomconfig", "factory", "Generic", "name", "mx", "com", matrix.Port, "hz", "9600");
            Assert.Equal("ok", browser.Json("cmd", "matrixcontroled", "factory", "Generic", "name", "mx", "checked", "true")["state"]);
            // Switching control on sends the stored route to the port at once.
            Assert.True(matrix.Saw("CLOSEALL.1V0.1X2.1V1."));
            Assert.Contains("Generic-mx " + matrix.Port, browser.Json("cmd", "systeminfo")["msg"]);

            // Changing the port of a controlled matrix resends the routes on the new port.
            browser.Post("cmd", "editmatrixcomconfig", "factory", "Generic", "name", "mx", "com", moved.Port, "hz", "9600");
            Assert.True(moved.Saw("CLOSEALL.1V0.1X2.1V1."));

            // A port that cannot open makes the next switch-on answer "ng" with the send-failure
            // message.
            browser.Post("cmd", "editmatrixcomconfig", "factory", "Generic", "name", "mx", "com", "/nonexistent/port", "hz", "9600");
            var ack = browser.Json("cmd", "matrixcontroled", "factory", "Generic", "name", "mx", "checked", "true");
            Assert.Equal("ng", ack["state"]);
            Assert.Contains("发送命令失败", ack["msg"]);
            // Switching control off and deleting mx leaves matrixlist empty, as StorageTests
            // expects.
            browser.Post("cmd", "matrixcontroled", "factory", "Generic", "name", "mx", "checked", "false");
            browser.Post("cmd", "matrixdelonename", "factory", "Generic", "name", "mx");
        }
    }

    /// <summary>
    /// A time a few seconds ahead, off second 59: "each second" matches the due second and the
    /// next, and a minute has no second 60.
    /// </summary>
    static DateTime Due(DateTime from)
    {
        DateTime due = from.AddSeconds(3);
        // Example: from 12:00:55 the due time is 12:00:58; from 12:00:56 it would be 12:00:59, so
        // it moves to 12:01:00.
        return due.Second == 59 ? due.AddSeconds(1) : due;
    }

    string WaitForPlan(string cmd, params string[] pairs)
    {
        var body = new System.Collections.Generic.List<string> { "cmd", cmd };
        body.AddRange(pairs);
        Assert.Equal("ok", browser.Json(body.ToArray())["state"]);
        string status = null;
        // Up to 100 polls 100 ms apart, about 10 s. The last status is returned so a failed assert
        // shows it.
        for (int i = 0; i < 100 && status != "OK"; i++)
        {
            Thread.Sleep(100);
            status = browser.Json("cmd", "adddoitProcess")["msg"];
        }
        return status;
    }

    [Fact]
    public void PlanSavesScreenValuesAndTheRunnerReplaysThem()
    {
        using (var wall = new Wall("wallPlan", "1x2"))
        {
            browser.Cookie("selectType", "1");
            browser.Post("cmd", "screencomcmd", "cmmand", "W,SOURCE_Wall,07");
            Assert.Equal("OK", WaitForPlan("adddoitStart", "code", "P7"));
            Assert.Equal("OK", WaitForPlan("planeSave"));
            browser.Post("cmd", "adddoit", "code", "P7", "name", "seven", "comment", "");
            // Starting a recording under a code that adddoit has already saved is refused.
            Assert.Contains("已经存在", browser.Json("cmd", "adddoitStart", "code", "P7")["msg"]);

            // The wall is moved off 07 after saving, so the 07 frames awaited below can only come
            // from the replay.
            browser.Post("cmd", "screencomcmd", "cmmand", "W,SOURCE_Wall,01");
            DateTime due = Due(DateTime.Now), off = Due(due);
            browser.Post("cmd", "adddoitwithtimer", "type", "2", "name", "P7-seven", "time", due.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            // Power on runs with the plan; power off falls due while the plan is still replaying.
            browser.Post("cmd", "adddoitwithtimer", "type", "0", "name", "开机", "time", due.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            browser.Post("cmd", "adddoitwithtimer", "type", "1", "name", "关机", "time", off.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            browser.Post("cmd", "doittimer", "state", "1");
            try
            {
                // Eight seconds cover the three or four seconds until the task is due, plus the
                // replay.
                Assert.True(wall.Device.Saw("FB-03-11-11-21-07-AE", 8));
                Assert.True(wall.Device.Saw("FB-03-12-12-21-07-AE", 5));
                Assert.True(wall.Device.Saw("FB-03-12-12-68-00-AE", 5));
                Assert.DoesNotContain("FB-03-11-11-20-", wall.Device.Log);
                Assert.True(wall.Device.Saw("FB-03-11-FF-20-00-AE", 15));
                // With loop 1 each frame appears only once, even though "each second" matches two
                // seconds.
                Assert.Single(wall.Device.Log.Split('\n'), line => line == "FB-03-11-11-21-07-AE");
                Assert.Single(wall.Device.Log.Split('\n'), line => line == "FB-03-11-FF-20-01-AE");
            }
            finally
            {
                // Stopping the runner and deleting the tasks keeps later tests quiet.
                // TimedTasksAreStored expects its own task to be the only one.
                browser.Post("cmd", "doittimer", "state", "0");
                browser.Post("cmd", "deldoitwithtimer", "name", "P7-seven", "time", due.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
                browser.Post("cmd", "deldoitwithtimer", "name", "开机", "time", due.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
                browser.Post("cmd", "deldoitwithtimer", "name", "关机", "time", off.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            }
        }
    }

    [Fact]
    public void RunnerPowersOnAndOffWhenDueAndStopsWhenOff()
    {
        using (var wall = new Wall("wallTimer", "1x1"))
        {
            Assert.Equal("1", browser.Json("cmd", "doittimer", "state", "1")["msg"]);
            // Without a state, doittimer reports the current one.
            Assert.Equal("1", browser.Json("cmd", "doittimer")["msg"]);
            DateTime on = Due(DateTime.Now), off = Due(on);
            // Power on daily, from a day back: only the time of day counts.
            string onTime = on.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            browser.Post("cmd", "adddoitwithtimer", "type", "0", "name", "开机", "time", onTime, "loop", "4");
            browser.Post("cmd", "adddoitwithtimer", "type", "1", "name", "关机", "time", off.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            try
            {
                // This covers power on three or four seconds ahead and power off six to eight
                // seconds ahead.
                Thread.Sleep(8000);
                string log = wall.Device.Log;
                Assert.Contains("FB-03-11-FF-20-01-AE", log);
                Assert.True(log.IndexOf("FB-03-11-FF-20-00-AE") > log.IndexOf("FB-03-11-FF-20-01-AE"));

                // With the runner off, a changed task must send nothing, so the log length stays
                // the same over 2.5 s.
                browser.Post("cmd", "doittimer", "state", "0");
                browser.Post("cmd", "editdoitwithtimer", "type", "0", "name", "开机", "time", onTime, "loop", "4");
                int frames = wall.Device.Log.Length;
                Thread.Sleep(2500);
                Assert.Equal(frames, wall.Device.Log.Length);
            }
            finally
            {
                browser.Post("cmd", "doittimer", "state", "0");
                browser.Post("cmd", "deldoitwithtimer", "name", "开机", "time", onTime, "loop", "4");
                browser.Post("cmd", "deldoitwithtimer", "name", "关机", "time", off.ToString("yyyy-MM-dd HH:mm:ss"), "loop", "1");
            }
        }
    }
}
