/*
 * Request body naming a reader, plus the xKey and tKey strings.
 */
namespace LinkageDesktop.ModelsAPI
{
    public class EmergencyModel
    {
        public string nameReader { get; set; }

        public string xKey { get; set; }

        public string tKey { get; set; }
    }
}
