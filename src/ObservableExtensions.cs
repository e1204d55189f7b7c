/*
 * Adds the Rx operators the discovery pipeline uses: periodic re-emission of the latest item,
 * gates that run one inner sequence at a time, fire-and-forget async subscription and null
 * filtering. Each gating operator works the same way. A counter kept per subscription is claimed
 * with CompareExchange before an item passes the gate. Finally releases it when that item's inner
 * sequence completes, fails or is disposed, and items arriving while the gate is held are dropped,
 * not queued.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Validation;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class ObservableExtensions
    {
        /// <summary>
        /// Each item is emitted at once and then again every intervalFactory(item), and Switch
        /// drops the previous timer when a new item arrives. For example, A with a 5 s interval
        /// emits at 0, 5 s and 10 s, and B arriving at 7 s stops A and starts its own schedule.
        /// </summary>
        public static IObservable<TSource> RepeatPeriodically<TSource>(
            this IObservable<TSource> source,
            Func<TSource, TimeSpan> intervalFactory)
        {
            source.NotNull(nameof(source));
            intervalFactory.NotNull(nameof(intervalFactory));

            return source
                .Select(it => Observable.CombineLatest(
                    Observable.Return(it),
                    Observable.Timer(
                        TimeSpan.Zero,
                        intervalFactory.Invoke(it)),
                    (l, _) => l))
                .Switch();
        }

        public static IObservable<TSource> SwitchFirst<TSource>(this IObservable<IObservable<TSource>> sources)
        {
            sources.NotNull(nameof(sources));

            return Observable.Create<TSource>(o =>
            {
                // The counter is declared inside Create, so every subscriber gets its own gate: 0
                // means idle and 1 means an inner sequence is running.
                int runningCount = 0;
                return sources
                    .Where(_ => Interlocked.CompareExchange(ref runningCount, 1, 0) == 0)
                    .Select(it => it
                        .Finally(() => Interlocked.Decrement(ref runningCount))
                    )
                    .Switch()
                    .Subscribe(o);
            });
        }

        public static IObservable<TResult> SelectManyFirst<TSource, TResult>(
            this IObservable<TSource> source,
            Func<TSource, IObservable<TResult>> selector)
        {
            source.NotNull(nameof(source));
            selector.NotNull(nameof(selector));

            return Observable.Create<TResult>(o =>
                {
                    // The selector is invoked only for items that claimed the gate, so no work
                    // starts for dropped items.
                    int runningCount = 0;
                    return source
                        .Where(_ => Interlocked.CompareExchange(ref runningCount, 1, 0) == 0)
                        .Select(it => selector
                            .Invoke(it)
                            .Finally(() => Interlocked.Decrement(ref runningCount))
                        )
                        .Switch()
                        .Subscribe(o);
                }
            );
        }

        public static IObservable<TResult> SelectManyFirst<TSource, TResult>(
            this IObservable<TSource> source,
            Func<TSource, CancellationToken, Task<TResult>> selector)
        {
            source.NotNull(nameof(source));
            selector.NotNull(nameof(selector));

            return Observable.Create<TResult>(o =>
                {
                    int runningCount = 0;
                    return source
                        .Where(_ => Interlocked.CompareExchange(ref runningCount, 1, 0) == 0)
                        .Select(it => Observable
                            .FromAsync(ct => selector.Invoke(it, ct))
                            .Finally(() => Interlocked.Decrement(ref runningCount))
                        )
                        .Switch()
                        .Subscribe(o);
                }
            );
        }

        public static IDisposable SubscribeAsync<TSource>(this IObservable<TSource> source,
            Func<TSource, CancellationToken, Task> onNext)
        {
            source.NotNull(nameof(source));
            onNext.NotNull(nameof(onNext));

            return source
                .SelectMany(async (item, ct) =>
                {
                    await onNext(item, ct).ConfigureAwait(false);
                    return item;
                })
                .Subscribe();
        }

        public static void SubscribeAsync<TSource>(this IObservable<TSource> source,
            Func<TSource, CancellationToken, Task> onNext, CancellationToken cancellationToken)
        {
            source.NotNull(nameof(source));
            onNext.NotNull(nameof(onNext));

            source
                .SelectMany(async (item, ct) =>
                {
                    await onNext(item, ct).ConfigureAwait(false);
                    return item;
                })
                .Subscribe(cancellationToken);
        }

        public static IObservable<TSource> WhereNotNull<TSource>(this IObservable<TSource?> source)
            where TSource : class
        {
            // The null-forgiving operator changes only the declared nullability, because Where has
            // already removed the nulls.
            return source.Where(it => it != null)!;
        }
    }
}
