/*
 * Holds a 9080 result: status, code, message, description, five-character return status,
 * 32-character key and raw reply bytes.
 */
namespace LinkageDesktop.Models
{
    public class Send9080Model
    {
        public bool status { get; set; }

        public int statusCode { get; set; }

        public string message { get; set; }

        public string description { get; set; }

        public string ReturnStatus5 { get; set; }

        public string xKey32 { get; set; }

        public byte[] receive9080 { get; set; }
    }
}
