using System.Collections.Generic;

/// <summary>
/// A growable array: Add appends (doubling the buffer when it is full) and foreach walks the items in
/// the order they were added.
/// </summary>
public class FastList<T> : IEnumerable<T> {

	private T[] buffer = new T[16];
	private int size;

	public void Add(T item)
	{
		if (size == buffer.Length)
			System.Array.Resize(ref buffer, buffer.Length * 2);
		buffer[size++] = item;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; i++)
			yield return buffer[i];
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
