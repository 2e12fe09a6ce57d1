// Stand-in for the card reader: the reader's own library over a USB card reader can't be had here.
// Each file in the data folder's readers/ is a reader named by the file; an empty file is a reader with no card,
// else its key=value lines are the card: a number key is a member that ReadData reads, serial= the chip's serial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DOALinkageCenter
{
    public static class SCAPI
    {
        private const int NoCard = 2002;
        private const int UnknownReader = 2003;
        private const int NoMember = 3001;

        // The card of the reader that OpenReader opened last.
        private static Dictionary<string, string> card;

        internal static string[] Readers()
        {
            string folder = Path.Combine(StubData.Folder, "readers");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray() : new string[0];
        }

        public static int ListReader(ref string list, ref int status)
        {
            list = string.Concat(Readers().Select(name => name.Length.ToString("00") + name + "\r\n"));
            return Result(0, ref status);
        }

        public static int OpenReader(ref string name, ref int status)
        {
            card = null;
            string file = Path.Combine(StubData.Folder, "readers", name);
            if (!File.Exists(file))
            {
                return Result(UnknownReader, ref status);
            }
            var lines = File.ReadAllLines(file).Where(line => line.Contains("=")).ToList();
            if (lines.Count == 0)
            {
                return Result(NoCard, ref status);
            }
            card = lines.ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
            return Result(0, ref status);
        }

        public static int GetCardStatus(ref string atr, ref int atrLength, int state, ref int activeProtocol, ref int status)
        {
            return CardResult(ref status);
        }

        public static int SelectApplet(ref byte aid, int length, ref int status)
        {
            return CardResult(ref status);
        }

        public static int GetInfoADM(ref string serial, ref int serialLength, ref int cardStatus, ref string version, ref int status)
        {
            cardStatus = card == null ? 0 : 1;
            return CardResult(ref status);
        }

        public static int VerifyPIN(int pinType, int reader, ref int keyNo, ref int status)
        {
            return CardResult(ref status);
        }

        public static int ReadData(int type, int member, int length, ref string data, ref int status)
        {
            string value = null;
            bool found = card != null && card.TryGetValue(member.ToString(), out value);
            data = Fit(value, length);
            return found ? Result(0, ref status) : Result(card == null ? NoCard : NoMember, ref status);
        }

        public static int GetCardInfo(ref string serial, ref string issue, ref string expiry, ref string address, ref string photo, ref int status)
        {
            if (card == null)
            {
                return Result(NoCard, ref status);
            }
            string value;
            card.TryGetValue("serial", out value);
            serial = Fit(value, serial.Length);
            return Result(0, ref status);
        }

        public static int GetMatchStatus(int envelope, int reader, ref string challenge, int challengeLength, ref string data, ref int dataLength, ref int matchScore, ref int status)
        {
            int result = GetRMAC(ref challenge, challengeLength, ref data, ref dataLength, ref status);
            matchScore = result == 0 ? 1 : 0;
            return result;
        }

        // The card's answer to a challenge: SHA-256 of the challenge and the card's serial, in hex.
        public static int GetRMAC(ref string challenge, int challengeLength, ref string data, ref int dataLength, ref int status)
        {
            if (card == null)
            {
                return Result(NoCard, ref status);
            }
            string serial;
            card.TryGetValue("serial", out serial);
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(challenge.Substring(0, challengeLength) + serial));
                data = BitConverter.ToString(hash).Replace("-", "");
            }
            dataLength = data.Length;
            return Result(0, ref status);
        }

        public static int EnvelopeGMSx(int mode, ref string data, int dataLength, ref string base64, ref int base64Length, ref int status)
        {
            base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(data.Substring(0, dataLength)));
            base64Length = base64.Length;
            return Result(0, ref status);
        }

        private static int CardResult(ref int status)
        {
            return Result(card == null ? NoCard : 0, ref status);
        }

        private static int Result(int code, ref int status)
        {
            status = code;
            return code;
        }

        private static string Fit(string value, int length)
        {
            return (value ?? "").PadRight(length).Substring(0, length);
        }
    }
}
