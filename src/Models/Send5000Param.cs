/*
 * Inputs for a 5000 request; the digit suffixes match that request's field widths of 5, 2 and 3.
 */
namespace LinkageDesktop.Models
{
    public class Send5000Param
    {
        public string idCardNoPeople { get; set; }

        public string host { get; set; }

        public string tKey { get; set; }

        public string officeCode5 { get; set; }

        public string versionCode2 { get; set; }

        public string serviceCode3 { get; set; }
    }
}
