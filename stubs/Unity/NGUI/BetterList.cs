// Stand-in for NGUI's BetterList<T>, written from the game's calls: a growable array whose buffer and size are open.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	internal void Add(T item)
	{
		if (buffer == null || size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
		buffer[size++] = item;
	}

	public void Clear() { size = 0; }

	public T[] ToArray()
	{
		var a = new T[size];
		if (size > 0) Array.Copy(buffer, a, size);
		return a;
	}

	public bool Contains(T item)
	{
		for (int i = 0; i < size; i++) if (EqualityComparer<T>.Default.Equals(buffer[i], item)) return true;
		return false;
	}
}
