/*
 * Holds a byte buffer with its used length, plus two identifier strings.
 */
namespace LinkageDesktop.Models
{
    public class IDCardOperatorModel
    {
        public byte[] aIDBin { get; set; }

        public int aIDBinLength { get; set; }

        public string card_sn { get; set; }

        public string pid { get; set; }
    }
}
