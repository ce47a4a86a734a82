/*
 * Converts a Chinese numeral string such as 三百二十 into its value, treating a leading 负 as a minus
 * sign; an empty string gives 0.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace TorlaDex.Model
{
    public static class Numbers
    {
        /// <summary>
        /// converts chinese numbers into arabic digits
        /// </summary>
        /// <param name="chars"></param>
        /// <returns></returns>
        public static decimal ToDigitsConverter(string chars)
        {
            var isSub = false;
            if (chars.StartsWith("负"))
            {
                chars = chars.Substring(1);
                isSub = true;
            }

            // Each numeral maps to a digit 0–9 or to a unit of 10, 100, 1000, 10000 or 100000000.
            // A character outside the table makes the lookup throw KeyNotFoundException.
            var m = new Dictionary<string, int>();
            var s = "○零一二两三四五六七八九十百千万亿";
            var i = new int[] { 0, 0, 1, 2, 2, 3, 4, 5, 6, 7, 8, 9, 10, 100, 1000, 10000, 100000000 };

            for (var ii = 0; ii <= s.Length - 1; ii++)
                m.Add(s.Substring(ii, 1), i[ii]);

            long n = 0;
            var o = new List<long>();
            var u = new List<long>();
            long unit = 1;
            // A value smaller than the running group closes that group and saves it with its unit;
            // otherwise the value is multiplied in. 二十三万 gives groups 20 and 30000 with units 10
            // and 10000. After 零, the next digit starts a fresh group.
            for (var j = 0; j <= chars.Length - 1; j++)
            {
                var q = chars.Substring(j, 1);
                var p = m[q];
                if (p < n)
                {
                    o.Add(n);
                    u.Add(unit);
                    n = p;
                    unit = p >= 10 ? p : 1;
                }
                else
                {
                    if (n == 0)
                        n = 1;
                    n *= p;
                    if (p >= 10)
                        unit = p;
                }
            }

            o.Add(n);
            u.Add(unit);
            n = 0;

            //fixup
            var lastDigits = u[u.Count - 1];

            // Walking backwards, a group smaller than the one after it is scaled by the latest
            // unit. Here 20 becomes 200000, so the sum is 230000.
            for (var j = o.Count - 2; j >= 0; j += -1)
            {
                try
                {
                    if (o[j] < o[j + 1])
                        o[j] = o[j] * lastDigits;
                    else
                        lastDigits = u[j];
                }
                catch (Exception e)
                {
                }
            }


            for (var j = 0; j <= o.Count - 1; j++)
                n += o[j];

            if (isSub)
                n = -n;
            return n;
        }
    }
}
