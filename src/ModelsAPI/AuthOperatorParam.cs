/*
 * Request body with one field, the name of a reader.
 */
namespace LinkageDesktop.ModelsAPI
{
    public class AuthOperatorParam
    {
        public string nameReader { get; set; }
    }
}
