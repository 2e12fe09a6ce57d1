/*
 * Holds a reply: a status flag, a message and string data.
 */
namespace LinkageDesktop.Models
{
    public class LinkageDataModel
    {
        public bool status { get; set; }

        public string message { get; set; }

        public string data { get; set; }
    }
}
