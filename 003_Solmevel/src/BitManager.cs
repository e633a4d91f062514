using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Solmevel
{
    /// <summary>
    /// A fixed row of on/off flags, such as the days of a week or of a month, enumerated in Index
    /// order from 0.
    /// </summary>
    [Serializable]
    public class BitManager : IEnumerable<BitManager.BitItem>
    {
        private readonly List<BitItem> prvItems;

        public BitManager()
            : this(0, false)
        {
        }

        public BitManager(byte count, bool value)
        {
            prvItems = Enumerable.Range(0, count).Select(n => new BitItem((byte)n, value)).ToList();
        }

        public IEnumerator<BitItem> GetEnumerator()
        {
            return prvItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [Serializable]
        public class BitItem
        {
            public BitItem(byte index, bool value)
            {
                Index = index;
                Value = value;
            }

            public byte Index { get; private set; }

            public bool Value { get; set; }
        }
    }
}
