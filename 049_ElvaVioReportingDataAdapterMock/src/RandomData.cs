using System;
using System.Text;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// A seeded source of random names, counts and amounts for the generated mock data; the same
    /// seed gives the same sequence.
    /// </summary>
    internal sealed class RandomData
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private readonly Random random;
        private readonly decimal maxAmount;
        private readonly int maxDecimalPlaces;

        /// <summary>
        /// Initializes a new instance of the <see cref="RandomData"/> class.
        /// </summary>
        /// <param name="seed">The seed.</param>
        /// <param name="maxAmount">The largest amount <see cref="NextAmount"/> returns.</param>
        /// <param name="maxDecimalPlaces">The decimal places of the amounts.</param>
        public RandomData(int seed, decimal maxAmount, int maxDecimalPlaces)
        {
            this.random = new Random(seed);
            this.maxAmount = maxAmount;
            this.maxDecimalPlaces = maxDecimalPlaces;
        }

        /// <summary>
        /// Returns a random number that is at least <paramref name="minValue"/> and less than <paramref name="maxValue"/>.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            return this.random.Next(minValue, maxValue);
        }

        /// <summary>
        /// Returns a random string of capital letters.
        /// </summary>
        /// <param name="length">The string length.</param>
        public string NextString(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(Letters[this.random.Next(Letters.Length)]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns a random amount from zero up to the maximum amount, rounded to the decimal places.
        /// </summary>
        public decimal NextAmount()
        {
            return Math.Round((decimal)this.random.NextDouble() * this.maxAmount, this.maxDecimalPlaces);
        }
    }
}
