// Stand-in for the Linkage Center server (the AMI protocol): that sign-in and data service can't be had here,
// so its requests are answered in-process. A reply is the command, a five-character status, then its data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DOALinkageCenter
{
    public static class AMI
    {
        public class AMI_STATUS
        {
            public string GetStatus3Description(int status)
            {
                return status == NoSession ? "AMI session not opened" : status == UnknownCommand ? "Unknown AMI request" : status == NoServer ? "No AMI server at that host" : "AMI request failed, status " + status;
            }
        }

        private const int NoSession = 1;
        private const int UnknownCommand = 2;
        private const int NoServer = 3;

        private static string session;
        // The T keys that 9081 gave.
        private static readonly HashSet<string> tKeys = new HashSet<string>();

        public static void AMI_SESSION(ref string sid, ref int length)
        {
            session = sid.Substring(0, length);
        }

        public static int AMI_REQUEST(ref string host, ref string request, ref int requestLength, IntPtr reply, ref int maxLength, ref int replyLength, ref int timeOut, ref int status)
        {
            if (string.IsNullOrEmpty(host))
            {
                host = "localhost";
            }
            else if (host != "localhost")
            {
                status = NoServer;
                return status;
            }
            string text = request.Substring(0, requestLength);
            string command = text.Substring(0, 4);
            string answer;
            if (session == null)
            {
                status = NoSession;
                return status;
            }
            switch (command)
            {
                case "9080":
                    answer = "00000" + NewKey();
                    break;
                case "9081":
                    string tKey = NewKey();
                    lock (tKeys) tKeys.Add(tKey);
                    answer = "00000" + tKey;
                    break;
                case "5000":
                    answer = Linkage(text);
                    break;
                case "5090":
                    answer = KnownTKey(text) ? "00000" : "90001";
                    break;
                default:
                    status = UnknownCommand;
                    return status;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(command + answer);
            replyLength = Math.Min(bytes.Length, maxLength);
            Marshal.Copy(bytes, 0, reply, replyLength);
            status = 0;
            return 0;
        }

        // 5000 + T key (32) + office code (5) + version (2) + service code (3) + pid: the service's record of that pid.
        private static string Linkage(string request)
        {
            if (request.Length <= 46 || !KnownTKey(request))
            {
                return "90001";
            }
            string file = Path.Combine(StubData.Folder, "linkage", request.Substring(43, 3), request.Substring(46).Trim() + ".json");
            return File.Exists(file) ? "00000" + File.ReadAllText(file) : "90500";
        }

        // Whether the T key that follows the command is one that 9081 gave.
        private static bool KnownTKey(string request)
        {
            lock (tKeys) return request.Length >= 36 && tKeys.Contains(request.Substring(4, 32));
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }
}
