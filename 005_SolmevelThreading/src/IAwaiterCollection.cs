/*
 * Combines the awaiter pattern with enumeration of T, so a single object can be both awaited and
 * iterated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Solmevel.Threading
{
    public interface IAwaiterCollection<T> : INotifyCompletion, IEnumerator<T>, IEnumerable<T>
    {
        Boolean IsCompleted { get; }
        Boolean GetResult();
        IAwaiterCollection<T> GetAwaiter();
        Boolean IsAwaitable { get; }
    }
}
