using System;
using System.Globalization;

namespace LinkageDesktop.Utilities
{
    public static class CoreFunction
    {
        // A card date, yyyyMMdd in the Buddhist era, as dd/MM/yyyy in the Christian era; other text comes back as it was.
        public static string ConvertDateEN(string dateTH)
        {
            int yearTH;
            DateTime date;
            if (dateTH.Length == 8 && int.TryParse(dateTH.Substring(0, 4), out yearTH)
                && DateTime.TryParseExact((yearTH - 543).ToString("0000") + dateTH.Substring(4), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            return dateTH;
        }
    }
}
