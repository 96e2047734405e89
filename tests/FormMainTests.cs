/*
 * Opens the real form in-process, edits fields found by control name, clicks its buttons, and
 * checks both the JSON files written next to the test assembly and what a second form loads back
 * from them. Each test starts without settings files, so the form begins from its defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using VProxyConfigurationTool;
using Xunit;

public class FormMainTests
{
    static string PathOf(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

    /// <summary>
    /// xUnit builds a new instance for each test, so the files are deleted before every test;
    /// deleting a missing file does nothing.
    /// </summary>
    public FormMainTests()
    {
        foreach (var file in new[] { "turnserver.json", "webrtc.json", "webserver.json", "routing.json" })
            File.Delete(PathOf(file));
    }

    static FormMain Open(int tab = -1)
    {
        var form = new FormMain(tab);
        form.Show();
        return form;
    }

    /// <summary>
    /// Finds the field table by its section name, then the field within it by its property name.
    /// </summary>
    static Control Field(Form form, string section, string name) => form.Controls.Find(section, true)[0].Controls[name];

    static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

    static ListBox IceServers(Form form) => (ListBox)form.Controls.Find("ice_servers", true)[0];

    [Fact]
    public void SaveWritesEveryPageAndLoadsItBack()
    {
        var form = Open();
        ((NumericUpDown)Field(form, "turn", "port")).Value = 3479;
        Field(form, "api", "listen").Text = ":8081";
        Field(form, "webrtc", "candidates").Text = "1.2.3.4:82 host:82";
        Field(form, "web", "Host").Text = "camera";
        Field(form, "routing", "BroadcastServerIP").Text = "127.0.0.1";
        Click(form, "Save");
        // Outside install mode, the form stays open after saving.
        Assert.False(form.IsDisposed);

        var webrtc = JObject.Parse(File.ReadAllText(PathOf("webrtc.json")));
        Assert.Equal(":8081", (string)webrtc["api"]["listen"]);
        // The untouched log section is still written, with its default level.
        Assert.Equal("info", (string)webrtc["log"]["level"]);
        Assert.Equal(3479, (int)JObject.Parse(File.ReadAllText(PathOf("turnserver.json")))["port"]);

        // A second form reads back the files that were just written.
        var loaded = Open();
        Assert.Equal(3479, ((NumericUpDown)Field(loaded, "turn", "port")).Value);
        Assert.Equal("1.2.3.4:82 host:82", Field(loaded, "webrtc", "candidates").Text);
        Assert.Equal("camera", Field(loaded, "web", "Host").Text);
        Assert.Equal("127.0.0.1", Field(loaded, "routing", "BroadcastServerIP").Text);
    }

    [Fact]
    public void MissingFilesGiveDefaults()
    {
        var form = Open();
        Assert.Equal(80, ((NumericUpDown)Field(form, "web", "LocalPort")).Value);
        Assert.Equal("vma", Field(form, "web", "Host").Text);
        Assert.Equal("", Field(form, "routing", "BroadcastServerIP").Text);
    }

    [Fact]
    public void StartTabOpensThatPageOrTheFirst()
    {
        Assert.Equal(2, Open(2).Controls.OfType<TabControl>().Single().SelectedIndex);
        // There are only four pages, so 4 is out of range and falls back to the first.
        Assert.Equal(0, Open(4).Controls.OfType<TabControl>().Single().SelectedIndex);
    }

    [Fact]
    public void IceServersAreAddedUpdatedRemovedAndSaved()
    {
        var form = Open(1);
        var list = IceServers(form);
        Field(form, "ice_server", "urls").Text = "stun:a turn:b";
        Field(form, "ice_server", "username").Text = "u";
        Click(form, "Add");
        // Update runs with nothing selected; the assertion expects the added entry to be left as
        // it was.
        Click(form, "Update");
        Assert.Equal("stun:a turn:b u ", list.Items[0].ToString());

        list.SelectedIndex = 0;
        Field(form, "ice_server", "credential").Text = "c";
        Click(form, "Update");
        Click(form, "Save");
        var saved = JObject.Parse(File.ReadAllText(PathOf("webrtc.json")))["webrtc"]["ice_servers"][0];
        Assert.Equal("turn:b", (string)saved["urls"][1]);
        Assert.Equal("c", (string)saved["credential"]);

        // A newly opened form reads back the saved server with its credential; the first form's
        // list is still the one used for the removal.
        Assert.Equal("stun:a turn:b u c", IceServers(Open()).Items[0].ToString());
        list.SelectedIndex = 0;
        Click(form, "Remove");
        Assert.Empty(list.Items);
    }

    [Fact]
    public void InstallModeClosesAfterSave()
    {
        // Sets the private flag behind Program.IsRunningAsInstall; the finally block resets it so
        // that later tests do not close on save.
        var install = typeof(FormMain).Assembly.GetType("VProxyConfigurationTool.Program").GetField("_isRunningAsInstall", BindingFlags.NonPublic | BindingFlags.Static);
        install.SetValue(null, true);
        try
        {
            var form = Open();
            Click(form, "Save");
            Assert.True(File.Exists(PathOf("routing.json")));
            Assert.True(form.IsDisposed);
        }
        finally { install.SetValue(null, false); }
    }
}
