/*
 * Growable array wrapper. Add appends at CurInx and enlarges the storage when full, while the
 * indexer reads and writes any slot below the capacity regardless of CurInx. Length reports
 * capacity, not the number added.
 */
namespace BelriTia {
  using System;

  internal class DynArr<T> {
    private T[] m_arr;
    private int m_curInx;

    public T this[int index] {
      get {
        return m_arr[index];
      }
      set {
        m_arr[index] = value;
      }
    }

    public int Length {
      get {
        return m_arr.Length;
      }
    }

    public int CurInx {
      get {
        return m_curInx;
      }
      set {
        m_curInx = value;
      }
    }

    public DynArr() {
      m_arr = new T[100];
    }

    public DynArr(int capacity) {
      m_arr = new T[capacity];
    }

    public void Resize(int capacity) {
      Array.Resize(ref m_arr, capacity);
    }

    public void Add(T elem) {
      if (m_curInx >= m_arr.Length) {
        // Doubles from the current index: a full array of 100 grows to 200. Max makes a
        // zero-capacity array grow to 1.
        Array.Resize(ref m_arr, Math.Max(2 * m_curInx, 1));
      }
      m_arr[m_curInx++] = elem;
    }
  }
}
