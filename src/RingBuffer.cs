/*
 * A fixed-capacity first-in, first-out queue. Items are written at mWritePos and read from
 * mReadPos, and both wrap back to zero at capacity, while mNumElements counts the live slots. When
 * the buffer is full, Enqueue drops the item and throws only if a debugger is attached, while
 * EnqueueAndIgnoreOverFlow returns false. Dequeue and Peek throw on an empty buffer, and Dump
 * throws if asked to skip more items than the buffer holds. Reset and DumpAll discard the contents
 * without clearing the array.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;

public class RingBuffer<ObjectType>
{
	private ObjectType[] 	mQueue;

	private int		mReadPos;
	private int 	mWritePos;
	public int		mNumElements;
	private int		mCapacity;
	public string	mName;

	public RingBuffer(int capacity, string lName)
	{
		mName		= lName;
		mQueue		= new ObjectType[capacity];
		mReadPos	= 0;
		mWritePos	= 0;
		mCapacity	= capacity;
	}

	public void Reset()
	{
		mReadPos = 0;
		mWritePos = 0;
		mNumElements = 0;
	}

	public int Count {
		get { return mNumElements; }
	}

	public bool Contains(ObjectType existingObject)
	{
		for(int ln = 0; ln < mNumElements; ln++) {
			// The index wraps at most once because ln stays below mNumElements, which is never
			// more than capacity. For example, capacity 4, read position 3 and ln 2 give slot 1.
			int	lnPeekPos	= mReadPos + ln;
			if(lnPeekPos	>= mCapacity) {
				lnPeekPos	-= mCapacity;
			}
			if(mQueue[lnPeekPos].Equals(existingObject)) {
				return	true;
			}
		}
		return	false;
	}

	public bool EnqueueAndIgnoreOverFlow(ObjectType newObject)
	{
		if(mNumElements >= mCapacity) {
			return	false;
		}

		mQueue[mWritePos]	= newObject;
		mWritePos++;
		mNumElements++;
		if(mWritePos >= mCapacity) {
			mWritePos = 0;
		}
		return	true;
	}

	public void Enqueue(ObjectType newObject)
	{
		if(mNumElements >= mCapacity) {
			if(Debugger.IsAttached)
				throw new AssertException("Queue [" + mName + "] has exceeded its maximum size");
			return;
		}

		mQueue[mWritePos]	= newObject;
		mWritePos++;
		mNumElements++;
		if(mWritePos >= mCapacity) {
			mWritePos = 0;
		}
	}

	// The really important element right here :)
	public ObjectType Dequeue()
	{
		if(mNumElements == 0) {
			throw new AssertException("Trying to dequeue from an empty buffer"); 
		}

		ObjectType	returnValue	= mQueue[mReadPos];
		mReadPos++;

		if(mReadPos >= mCapacity) 
		{
			mReadPos = 0;
		}	

		mNumElements--;	
		return returnValue;
	}

	public ObjectType Peek(int offset)
	{
		if(mNumElements == 0) {
			throw new AssertException("Trying to peek from an empty buffer");
		}

		// The offset can exceed capacity, and the loop brings it back into range. For example,
		// capacity 4, read position 2 and offset 7 give 9, then 5, then slot 1.
		int	lnPeekPos	= mReadPos + offset;
		while(lnPeekPos >= mCapacity) {
			lnPeekPos -= mCapacity;
		}

		ObjectType returnValue = mQueue[lnPeekPos];

		return returnValue;
	}
	
	// Dump/ skip forward ... forget about data without reading it :)
	public void Dump(int lnCount)
	{
		if(mNumElements < lnCount) {
			throw new AssertException("Cannot dump " + lnCount + " items, only " + mNumElements +" in queue.");
		}
		// One subtraction is enough because mReadPos is below capacity and lnCount is no more than
		// mNumElements.
		mReadPos += lnCount;
		if(mReadPos >= mCapacity) {
			mReadPos -= mCapacity;
		}
		mNumElements -= lnCount;
	}
	
	// Dump/ skip forward ... forget about data without reading it :)
	public void DumpAll()
	{
		mNumElements	= 0;
		mReadPos		= mWritePos;
	}

	public bool IsFull()
	{
		return mNumElements == mCapacity;
	}
}
