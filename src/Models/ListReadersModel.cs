/*
 * Holds an array of reader names beside a separate count.
 */
namespace LinkageDesktop.Models
{
    public class ListReadersModel
    {
        public string[] RaederName { get; set; }

        public int Count { get; set; }
    }
}
