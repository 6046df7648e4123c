/*
 * Produces random values: uppercase strings, inclusive integers, a picked list element, a shuffled
 * sequence and a token. All but CreateToken share one clock-seeded Random, so their results depend
 * on call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace cyvivan.Connect
{
    public static class RandomHelper
    {
        private static Random random = new Random((Int32)DateTime.Now.Ticks);

        public static String GetString(Int32 size, Int32 emtpyProbability = 0)
        {
            if (emtpyProbability >= 100)
            {
                return String.Empty;
            }
            else
            {
                // GetInt(0, 100) has 101 outcomes, so a probability of 50 returns empty on draws 0
                // to 49.
                if (GetInt(0, 100) < emtpyProbability)
                {
                    return string.Empty;
                }
            }

            StringBuilder builder = new StringBuilder();
            for (var i = 0; i < size; i++)
            {
                // NextDouble is in [0,1), so 26 times it plus 65 floors to 65..90, the codes for A
                // through Z.
                Char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }

            return builder.ToString();
        }

        public static Int32 GetInt(Int32 fromInclusive, Int32 toInclusive)
        {
            // Next excludes its upper bound, so adding one makes toInclusive reachable.
            return random.Next(fromInclusive, toInclusive + 1);
        }

        public static T Sample<T>(this IList<T> inputs)
        {
            if (inputs == null || inputs.Count == 0)
            {
                return default(T);
            }
            else
            {
                if (inputs.Count == 1)
                {
                    return inputs[0];
                }
                else
                {
                    Int32 index = GetInt(0, inputs.Count - 1);
                    return inputs[index];
                }
            }
        }

        public static IEnumerable<T> RandomOrder<T>(this IEnumerable<T> input)
        {
            if (input == null)
            {
                return input;
            }
            // Keys run 0 to 999 and OrderBy is stable, so items with equal keys keep input order;
            // each enumeration draws new keys.
            return input.Select(x => new { Item = x, Order = random.Next(1000) })
                        .OrderBy(x => x.Order)
                        .Select(x => x.Item);
        }

        public static String CreateToken()
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[32];
                rng.GetNonZeroBytes(bytes);

                // The 32 bytes encode to 44 Base64 characters; removing '+', '/' and '=' leaves a
                // variable-length alphanumeric token.
                return Regex.Replace(Convert.ToBase64String(bytes), "[^0-9a-zA-Z]+", "");
            }
        }

    }
}
