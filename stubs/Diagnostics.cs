// Stand-in for the maker's Solribex.Infrastructure.Diagnostics library: only what the discovery
// library calls.
using System;
using System.Reactive.Disposables;

namespace Solribex.Infrastructure.Diagnostics
{
    /// <summary>
    /// Keeps failures that must not end a running process; this one writes them to standard error.
    /// </summary>
    public sealed class LogStorage
    {
        public void AddEntry(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    /// <summary>
    /// Disposes what it holds in the order it was added.
    /// </summary>
    public sealed class DisposableContainer : IDisposable
    {
        public DisposableContainer(int capacity)
        {
            disposables = new CompositeDisposable(capacity);
        }

        public void Add(IDisposable disposable)
        {
            disposables.Add(disposable);
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        private readonly CompositeDisposable disposables;
    }
}
