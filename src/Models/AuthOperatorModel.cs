/*
 * Data holder for an authenticated flag plus host, xKey and tKey strings.
 */
namespace LinkageDesktop.Models
{
    public class AuthOperatorModel
    {
        public bool IsAuthenticated { get; set; }

        public string host { get; set; }

        public string xKey { get; set; }

        public string tKey { get; set; }
    }
}
