/*
 * Wraps a Queue<T> with a private lock object. Enqueue and Contains wait for the lock. TryDequeue,
 * TryPeek and TryContains use Monitor.TryEnter and return false at once if another thread holds
 * it, so false can mean either empty or busy. Count and IsEmpty read the queue without taking the
 * lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A thread safe queue
/// </summary>
public class ConcurrentQueue<T>
{
    //allows concurrent access to a queue via locking mechanism
    private Object mLock; 
    private Queue<T> mQueue;

    public ConcurrentQueue()
    {
        mQueue = new Queue<T>();
        mLock = new Object();
    }

    public int Count
    {
        get
        {
            return mQueue.Count;
        }
    }

    public bool IsEmpty
    {
        get
        {
            return mQueue.Count == 0;
        }
    }

    public void Enqueue(T obj)
    {
        // Exit sits in finally, so the lock is released even if Enqueue throws.
        Monitor.Enter(mLock);
        try
        {
            mQueue.Enqueue(obj);
        }
        finally
        {
            Monitor.Exit(mLock);
        }
    }

    /// <summary>
    /// Returns false with default(T) both when the queue is empty and when the lock is held
    /// elsewhere; it never waits.
    /// </summary>
    public bool TryDequeue(out T obj)
    {
        if (Monitor.TryEnter(mLock))
        {
            try
            {
                if (mQueue.Count == 0)
                {
                    obj = default(T);
                    return false;
                }
                obj = mQueue.Dequeue();
                return true;
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }
        else //did not get a lock
        {
            obj = default(T);
            return false;
        }
    }

    public bool TryPeek(out T obj)
    {
        if (Monitor.TryEnter(mLock))
        {
            try
            {
                if (mQueue.Count == 0)
                {
                    obj = default(T);
                    return false;
                }
                obj = mQueue.Peek();
                return true;
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }
        else //did not get a lock
        {
            obj = default(T);
            return false;
        }

    }

    public bool Contains(T compareObj)
    {
        Monitor.Enter(mLock);
        try
        {
            return mQueue.Contains(compareObj);
        }
        finally
        {
            Monitor.Exit(mLock);
        }
        
    }

    /// <summary>
    /// The return value reports whether the lock was obtained, and isContained holds the answer
    /// only when that return value is true.
    /// </summary>
    public bool TryContains(T compareObj, out bool isContained)
    {
        if (Monitor.TryEnter(mLock))
        {
            try
            {
                isContained = mQueue.Contains(compareObj);
                return true;
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }
        else //did not get a lock
        {
            isContained = false;
            return false;
        }
    }
}
