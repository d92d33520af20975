using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Binary min-heap kept in a list. The element with the smallest CompareTo value is at index 0,
    /// and the children of index i are at 2i+1 and 2i+2. Equal elements come out in no fixed order.
    /// </summary>
    public class KoPriorityQueue<T> where T : IComparable<T>
    {
        private List<T> data;

        /// <summary>
        /// Constructor.
        /// </summary>
        public KoPriorityQueue()
        {
            data = new List<T>();
        }

        // Inserts a new element to the heap.
        public void Enqueue(T item)
        {
            data.Add(item);

            // Sift up. For example, a new item at index 5 is compared with its parent at (5-1)/2 =
            // 2, and it swaps only while it is strictly smaller.
            int ci = data.Count - 1;    // child index;   start at end
            while (ci > 0)
            {
                int pi = (ci - 1) / 2;  // parent index

                if (data[ci].CompareTo(data[pi]) >= 0)
                {                       // child item is larger than (or equal) parent so we're done
                    break;
                }
                T tmp = data[ci];
                data[ci] = data[pi];
                data[pi] = tmp;
                ci = pi;
            }
        }

        // Pops(REMOVE and RETURN) the most important element from the heap.
        public T Dequeue()
        {
            // An empty queue throws here, because data[0] is out of range.
            int li = data.Count - 1;    // last index (before removal)
            T frontItem = data[0];      // fetch the front

            // The last element moves to the root before it is removed. With a single element it is
            // written onto itself and then removed, which leaves the list empty.
            data[0] = data[li];
            data.RemoveAt(li);

            --li;                       // last index (after removal)

            int pi = 0;                 // parent index

            // Sift down. Each step swaps the parent with its smaller child until the parent is no
            // larger than that child.
            while (true)
            {
                int ci = pi * 2 + 1;    // left child (right = lc+1)
                if (ci > li)
                {
                    break;  // no children so done
                }

                int rc = ci + 1;    // right child
                if (rc <= li)
                {   // if there is a rc (ci + 1), and it is smaller than left child, use the rc instead
                    if (data[rc].CompareTo(data[ci]) < 0)
                    {
                        ci = rc;
                    }
                }
                if (data[pi].CompareTo(data[ci]) <= 0)
                {
                    break;
                }// parent is smaller than (or equal to) smallest child so done

                T tmp = data[pi];
                data[pi] = data[ci];
                data[ci] = tmp;  // swap parent and child
                pi = ci;
            }
            return frontItem;
        }

        // Returns the most important element from the heap without removing it.
        public T Peek()
        {
            // Throws on an empty queue. It does not return a default value.
            return data[0];
        }

        public int Count()
        {
            return data.Count;
        }

        public override string ToString()
        {
            string str = string.Empty;
            for (int i = 0; i < data.Count; ++i)
            {
                str += data[i].ToString() + " ";
            }
            str += ("count = " + data.Count);
            return str;
        }

        /// <summary>
        /// Walks every index and checks the heap order against both children. An empty heap counts
        /// as consistent.
        /// </summary>
        public bool IsConsistent()
        {
            // is the heap property true for all data?
            if (data.Count == 0)
            {
                return true;
            }
            int li = data.Count - 1; // last index
            for (int pi = 0; pi < data.Count; ++pi)
            { // each parent index
                int lci = 2 * pi + 1; // left child index
                int rci = 2 * pi + 2; // right child index
                if (lci <= li && data[pi].CompareTo(data[lci]) > 0) return false; // if lc exists and it's greater than parent then bad.
                if (rci <= li && data[pi].CompareTo(data[rci]) > 0) return false; // check the right child too.
            }
            return true; // passed all checks
        } // IsConsistent
    }
}
