/*
 * Loads four JSON settings files from the program's folder, builds one tab page per file with a
 * box of fields for each settings object, and writes all four files back when Save is clicked.
 * Fields are not bound to their objects. Section creates a field per property and records its
 * table in sections, Show copies values into the fields, and Read copies them back. Save must run
 * Read over every recorded table before it writes. ICE servers are edited separately through a
 * list box and a detached field table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace VProxyConfigurationTool
{
    public class FormMain : Form
    {
        private TabControl tabControl = new TabControl() { Dock = DockStyle.Fill };
        private TurnServerInfo turn;
        private WebRTCServerInfo webrtc;
        private WebServerInfo web;
        private RoutingInfo routing;
        // Each field table and the settings object that its fields edit.
        private Dictionary<Control, object> sections = new Dictionary<Control, object>();
        /// <summary>
        /// Holds the ice server objects themselves; Save copies its items back into
        /// webrtc.webrtc.ice_servers.
        /// </summary>
        private ListBox iceServers = new ListBox() { Name = "ice_servers", Width = 300, Height = 100 };
        private Control iceFields;

        public FormMain(int startTab)
        {
            Text = "VProxy Configuration Tool";
            Width = 860;
            Height = 600;

            // ReadFile returns null for a missing file, so the page falls back to a default
            // object.
            turn = ReadFile<TurnServerInfo>("turnserver.json") ?? new TurnServerInfo();
            webrtc = ReadFile<WebRTCServerInfo>("webrtc.json") ?? new WebRTCServerInfo();
            // Subsections absent from webrtc.json come back null and are replaced here, because
            // Section needs an object to reflect over.
            webrtc.api = webrtc.api ?? new WebRTCServerInfo_api();
            webrtc.log = webrtc.log ?? new WebRTCServerInfo_log();
            webrtc.webrtc = webrtc.webrtc ?? new WebRTCServerInfo_webrtc();
            webrtc.vproxy = webrtc.vproxy ?? new WebRTCServerInfo_vproxy();
            web = new WebServerInfo(ReadFile<WebServerInfo>("webserver.json"));
            routing = new RoutingInfo(ReadFile<RoutingInfo>("routing.json"));

            Section(Page("TURN server"), "turn", turn);
            Control page = Page("WebRTC server");
            Section(page, "api", webrtc.api);
            Section(page, "log", webrtc.log);
            Section(page, "webrtc", webrtc.webrtc);
            Section(page, "vproxy", webrtc.vproxy);
            Section(Page("Web server"), "web", web);
            Section(Page("Routing"), "routing", routing);

            iceServers.Items.AddRange(webrtc.webrtc.ice_servers.ToArray());
            // Selecting a server fills the editor fields with its values; clearing the selection
            // leaves them as they are.
            iceServers.SelectedIndexChanged += (s, e) => { if (iceServers.SelectedItem != null) Show(iceFields, iceServers.SelectedItem); };
            iceFields = Section(page, "ice_server", new WebRTCServerInfo_webrtc_ice_server());
            // Removed so that Save does not read the editor into its throwaway object; ice servers
            // are saved from the list box instead.
            sections.Remove(iceFields);
            page.Controls.Add(iceServers);
            // Each Add reads the editor into a new object, so list entries never share an
            // instance.
            Button("Add", page, (s, e) => iceServers.Items.Add(Read(iceFields, new WebRTCServerInfo_webrtc_ice_server())));
            Button("Update", page, (s, e) =>
            {
                // Edits a copy and assigns it back to the same slot, which makes the list box
                // redraw the entry's text. The null check skips the update when there is no server
                // to copy.
                var server = WebRTCServerInfo_webrtc_ice_server.Clone(iceServers.SelectedItem as WebRTCServerInfo_webrtc_ice_server);
                if (server != null) iceServers.Items[iceServers.SelectedIndex] = Read(iceFields, server);
            });
            Button("Remove", page, (s, e) => { if (iceServers.SelectedIndex >= 0) iceServers.Items.RemoveAt(iceServers.SelectedIndex); });

            // An out-of-range start tab opens the first page; with four pages, 4 or -1 gives 0.
            tabControl.SelectedIndex = startTab >= 0 && startTab < tabControl.TabCount ? startTab : 0;
            Controls.Add(tabControl);
            // Added after the tab control so that docking places the bottom button first and the
            // filled tab control takes the space left above it.
            Button("Save", this, Save).Dock = DockStyle.Bottom;
        }

        private void Save(object sender, EventArgs e)
        {
            // Without this step the files would hold the values loaded at startup, not the edited
            // ones.
            foreach (var section in sections)
                Read(section.Key, section.Value);
            webrtc.webrtc.ice_servers = iceServers.Items.Cast<WebRTCServerInfo_webrtc_ice_server>().ToList();
            WriteFile("turnserver.json", turn);
            WriteFile("webrtc.json", webrtc);
            WriteFile("webserver.json", web);
            WriteFile("routing.json", routing);
            // The installer that started the tool waits for it to close.
            if (Program.IsRunningAsInstall)
                Close();
        }

        private static string PathOf(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        private static T ReadFile<T>(string file) where T : class
        {
            // Replace, so that lists read from the file don't add to the lists' defaults.
            var settings = new JsonSerializerSettings() { ObjectCreationHandling = ObjectCreationHandling.Replace };
            // A missing file yields null for the caller to replace with defaults.
            return File.Exists(PathOf(file)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(file)), settings) : null;
        }

        private static void WriteFile(string file, object value)
        {
            File.WriteAllText(PathOf(file), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private Control Page(string title)
        {
            // Returns the flow panel inside the page, so the sections and buttons added to it wrap
            // and scroll together.
            var page = new TabPage(title);
            var panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, AutoScroll = true };
            page.Controls.Add(panel);
            tabControl.TabPages.Add(page);
            return panel;
        }

        private static Button Button(string text, Control parent, EventHandler click)
        {
            var button = new Button() { Name = text, Text = text };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Adds a box of labelled fields, one for each int, string or string list property of
        /// target, each named after its property. String lists are separated by spaces.
        /// </summary>
        private Control Section(Control page, string name, object target)
        {
            // The table is named after the section, so a field can be found by section name and
            // then property name; the table is returned rather than the box.
            var box = new GroupBox() { Text = name, AutoSize = true };
            var table = new TableLayoutPanel() { Name = name, ColumnCount = 2, AutoSize = true, Top = 16 };
            foreach (var p in target.GetType().GetProperties())
            {
                // The ice server list is edited through the list box, not as a field.
                if (p.PropertyType == typeof(List<WebRTCServerInfo_webrtc_ice_server>))
                    continue;
                table.Controls.Add(new Label() { Text = p.Name, AutoSize = true, UseMnemonic = false });
                // Int fields are limited to 0 through IPEndPoint.MaxPort, which is 65535; every
                // other property gets a text box.
                Control field = p.PropertyType == typeof(int) ? new NumericUpDown() { Maximum = IPEndPoint.MaxPort } : (Control)new TextBox() { Width = 220 };
                field.Name = p.Name;
                field.Tag = p;
                table.Controls.Add(field);
            }
            Show(table, target);
            sections.Add(table, target);
            box.Controls.Add(table);
            page.Controls.Add(box);
            return table;
        }

        private static void Show(Control table, object target)
        {
            foreach (Control field in table.Controls)
            {
                // Labels have no Tag, so value is null and neither branch below applies to them.
                object value = (field.Tag as PropertyInfo)?.GetValue(target);
                // String lists are joined with single spaces, so a list holding a:1 and b:2 shows
                // as "a:1 b:2".
                if (field is NumericUpDown number)
                    number.Value = (int)value;
                else if (field is TextBox)
                    field.Text = value is List<string> list ? string.Join(" ", list) : (string)value;
            }
        }

        private static object Read(Control table, object target)
        {
            foreach (Control field in table.Controls)
            {
                var p = field.Tag as PropertyInfo;
                // Any text-box property that is not a string is given a List<string>: " a  b "
                // splits into [a, b] with the empty pieces dropped, and empty text gives an empty
                // list.
                if (field is NumericUpDown number)
                    p.SetValue(target, (int)number.Value);
                else if (field is TextBox)
                    p.SetValue(target, p.PropertyType == typeof(string) ? (object)field.Text : field.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList());
            }
            return target;
        }
    }
}
