/*
 * Holds a 5090 result: whether it succeeded, and a message.
 */
namespace LinkageDesktop.Models
{
    public class Send5090Model
    {
        public bool status { get; set; }

        public string message { get; set; }
    }
}
