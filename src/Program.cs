/*
 * Holds plain settings objects for a TURN server, a WebRTC server with its nested sections, a web
 * server and port routing, plus the entry point that reads command-line switches before opening
 * the main window. WebServerInfo and RoutingInfo copy another instance property by property in
 * their constructors, while ICE server entries are copied through a static Clone. Main scans the
 * arguments for "-tab" and "-install" values and keeps the install choice in a static flag exposed
 * through IsRunningAsInstall.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VProxyConfigurationTool
{
    public class TurnServerInfo
    {
        public string publicIP { get; set; } = "";
        public int port { get; set; } = 3478;
        public string realm { get; set; } = "";
        public string users { get; set; } = "";
        public int tlsPort { get; set; } = 5349;
        public string tlsCert { get; set; } = "";
        public string tlsKey { get; set; } = "";
        public string log { get; set; } = "info";

        public TurnServerInfo() { }
    }



    public class WebRTCServerInfo
    {
        /// <summary>
        /// All four sections start as null, so a caller must assign each one before reading its
        /// members.
        /// </summary>
        public WebRTCServerInfo_api api { get; set; } = null;
        public WebRTCServerInfo_log log { get; set; } = null;
        public WebRTCServerInfo_webrtc webrtc { get; set; } = null;
        public WebRTCServerInfo_vproxy vproxy { get; set; } = null;
    }

    public class WebRTCServerInfo_api
    {
        public string listen { get; set; } = ":81";
        public string static_dir { get; set; } = "webrtc";
        public string origin { get; set; } = "*";
        public string tls_listen { get; set; } = ":453";
        public string tls_cert { get; set; } = "";
        public string tls_key { get; set; } = "";
    }


    public class WebRTCServerInfo_log
    {
        public string level { get; set; } = "info";
        public string melledor { get; set; } = "info";
    }

    public class WebRTCServerInfo_webrtc
    {
        public string listen { get; set; } = ":82/tcp";
        /// <summary>
        /// The default candidate list holds the same address as the default listen value.
        /// </summary>
        public List<string> candidates { get; set; } = new List<string>() { ":82/tcp" };
        public List<WebRTCServerInfo_webrtc_ice_server> ice_servers { get; set; } = new List<WebRTCServerInfo_webrtc_ice_server>();
    }

    public class WebRTCServerInfo_webrtc_ice_server
    {
        public List<string> urls { get; set; } = new List<string>();
        public string username { get; set; } = "";
        public string credential { get; set; } = "";

        /// <summary>
        /// Joins each url, then the username and the credential, separated by single spaces; for
        /// urls ["a","b"], username "u" and credential "c" the result is "a b u c".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach(var v in urls)
            {
                str += v.ToString() + " ";
            }
            str += username + " ";
            str += credential;
            return str;
        }
        public static WebRTCServerInfo_webrtc_ice_server Clone(WebRTCServerInfo_webrtc_ice_server input)
        {
            if (input == null) return null;
            WebRTCServerInfo_webrtc_ice_server result = new WebRTCServerInfo_webrtc_ice_server();
            // The clone gets its own list filled with the input's url strings, so adding to or
            // removing from one list leaves the other unchanged.
            result.urls.AddRange(input.urls);
            result.username = input.username;
            result.credential = input.credential;
            return result;
        }
    }

    public class WebRTCServerInfo_vproxy
    {
        public string host { get; set; } = "127.0.0.2:80";
        public string tls { get; set; } = "";
        public string rtsp { get; set; } = "";
    }


    public class WebServerInfo
    {
        public WebServerInfo()
        {
            SetupDefaultParameters();
        }
        /// <summary>
        /// A null source falls back to the defaults: local port 80, host "vma", host port 4444.
        /// </summary>
        public WebServerInfo(WebServerInfo info)
        {
            if (info != null)
            {
                LocalPort = info.LocalPort;
                Host = info.Host;
                HostPort = info.HostPort;
            }
            else
            {
                SetupDefaultParameters();
            }
        }
        private void SetupDefaultParameters()
        {
            LocalPort = 80;
            Host = "vma";
            HostPort = 4444;
        }

        public int LocalPort { get; set; }
        public string Host { get; set; }
        public int HostPort { get; set; }
    }

    public class RoutingInfo
    {
        public RoutingInfo() { }

        /// <summary>
        /// With a null source nothing is set, so the ports stay 0 and BroadcastServerIP stays null.
        /// </summary>
        public RoutingInfo(RoutingInfo info)
        {
            if (info != null)
            {
                StartPort = info.StartPort;
                EndPort = info.EndPort;
                BroadcastServerIP = info.BroadcastServerIP;
                BroadcastPort = info.BroadcastPort;
            }
        }

        public int StartPort { get; set; }
        public int EndPort { get; set; }
        public string BroadcastServerIP { get; set; }
        public int BroadcastPort { get; set; }
    }

    static class Program
    {
        private static bool _isRunningAsInstall = false;

        public static bool IsRunningAsInstall { get { return _isRunningAsInstall; } }


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A value of -1 marks a switch or value that was not found; arg_start_tab stays -1
            // when "-tab" is absent, but becomes 0 when its value does not parse, because TryParse
            // writes 0 on failure.
            int arg_start_tab = -1;
            int arg_tab_value = -1;
            int arg_install = -1;
            for (int i = 0;i < args.Length; i++)
            {
                // A switch records the index of the following argument, and the check below reads
                // it on the next pass; for "-tab 2", pass 0 stores index 1 and pass 1 parses 2. A
                // switch given last points past the array and is never read.
                if (args[i].ToLower() == "-tab")
                    arg_tab_value = i + 1;
                if (i == arg_tab_value)
                    int.TryParse(args[i], out arg_start_tab);

                if (args[i].ToLower() == "-install")
                    arg_install = i + 1;
                if (i == arg_install)
                {
                    // Only "yes", in any letter case, turns the install flag on; any other value
                    // leaves it false.
                    if (args[i].ToLower() == "yes")
                        _isRunningAsInstall = true;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The tab number reaches the form unchecked, including -1 or 0.
            Application.Run(new FormMain(arg_start_tab));
        }

        
    }
}
