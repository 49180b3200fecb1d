// Stand-in for Unity's UnityEngine.Pool.ObjectPool: a stack of released objects; Get reuses one
// or creates one; a release past maxSize destroys the object instead of keeping it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// Unity's pool also counts objects (CountAll, CountActive, CountInactive) and implements
    /// IDisposable; this stub keeps no counts and has no Dispose.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> createFunc;
        readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            this.createFunc = createFunc;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
            inactive = new Stack<T>(Math.Max(0, defaultCapacity));
        }

        public T Get()
        {
            T element;
            if (inactive.Count == 0)
            {
                element = createFunc();
            }
            else
            {
                element = inactive.Pop();
            }
            actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>Returns an object; with collectionCheck, releasing one that is already in the pool throws.</summary>
        public void Release(T element)
        {
            // Unity runs this duplicate-release check only in the Editor; this stub runs it
            // whenever collectionCheck is set.
            if (collectionCheck && inactive.Count > 0)
                foreach (T e in inactive)
                    if (ReferenceEquals(e, element))
                        throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize)
            {
                inactive.Push(element);
            }
            else
            {
                actionOnDestroy?.Invoke(element);
            }
        }

        /// <summary>Destroys every pooled (inactive) object.</summary>
        public void Clear()
        {
            while (inactive.Count > 0)
            {
                T e = inactive.Pop();
                actionOnDestroy?.Invoke(e);
            }
        }
    }
}
