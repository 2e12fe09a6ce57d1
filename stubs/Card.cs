// Stand-in for the card reader's .NET library: it lists the readers of the card reader's stand-in (SCAPI).
using DOALinkageCenter;

namespace ThaiSmardCard
{
    public class Card
    {
        // The readers' names, or null when there are none.
        public string[] GetReaders()
        {
            string[] readers = SCAPI.Readers();
            return readers.Length == 0 ? null : readers;
        }
    }
}
