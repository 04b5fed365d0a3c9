// Stand-in for UniRx, a small working replacement: reactive properties that tell their
// subscribers of each change, and tell a new subscriber the current value at once.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private T value;

        public ReactiveProperty() { }

        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                foreach (var observer in observers.ToArray()) observer.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            observer.OnNext(value);
            return new Subscription(() => observers.Remove(observer));
        }
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new Observer<T>(onNext));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            new Observable<T>(observer => source.Subscribe(v =>
            {
                if (predicate(v)) observer.OnNext(v);
            }));

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text, Func<T, string> selector) =>
            source.Subscribe(v => text.text = selector(v));
    }

    internal class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;

        public Observer(Action<T> onNext) { this.onNext = onNext; }

        public void OnNext(T value) => onNext(value);

        public void OnError(Exception error) => throw error;

        public void OnCompleted() { }
    }

    internal class Observable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public Observable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    internal class Subscription : IDisposable
    {
        private Action dispose;

        public Subscription(Action dispose) { this.dispose = dispose; }

        public void Dispose()
        {
            dispose?.Invoke();
            dispose = null;
        }
    }
}
