/*
 * Holds one card read's result as settable properties: a success flag, a numeric code with its
 * description, then the card's fields, each one kept as text.
 */
namespace LinkageDesktop.Models
{
    public class CardInfoViewModel
    {
        public bool status { get; set; }

        public int statusCode { get; set; }

        public string description { get; set; }

        public string CardNumber { get; set; }

        public string FullName_TH { get; set; }

        public string FullName_EN { get; set; }

        public string BirthDay { get; set; }

        public string Address { get; set; }

        public string Issue { get; set; }

        public string Expire { get; set; }

        public string Img { get; set; }
    }
}
