/*
 * Holds a PIN check result: status, code, message, enveloped data and match text.
 */
namespace LinkageDesktop.Models
{
    public class VerifyPinCodeModel
    {
        public bool status { get; set; }

        public int statusCode { get; set; }

        public string message { get; set; }

        public string envelopGMXs { get; set; }

        public string getMatch { get; set; }
    }
}
