/*
 * Holds a 9081 result: status, code, message and description, the five-character return status, T
 * key and host, and a pointer to unmanaged reply memory.
 */
using System;

namespace LinkageDesktop.Models
{
    public class Send9081Model
    {
        public bool status { get; set; }

        public int statusCode { get; set; }

        public string message { get; set; }

        public string description { get; set; }

        public string ReturnStatus5 { get; set; }

        public string tKey { get; set; }

        public string host { get; set; }

        public IntPtr receivePointer { get; set; }
    }
}
