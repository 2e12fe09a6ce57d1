/*
 * Holds one reader session's values: name, byte buffer and length, key, host, reply pointer, and a
 * card-data object created empty with each instance.
 */
using System;

namespace LinkageDesktop.Models
{
    public class UserInfoModel
    {
        public string readerName { get; set; }

        public byte[] aIDBin { get; set; }

        public int aIDBinLength { get; set; }

        public string xKey { get; set; }

        public string host { get; set; }

        public IntPtr receivePointer { get; set; }

        public IDCardOperatorModel idCardInfo { get; set; } = new IDCardOperatorModel();
    }
}
