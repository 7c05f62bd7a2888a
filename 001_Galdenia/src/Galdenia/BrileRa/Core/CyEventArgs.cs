using System;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Needed to create event handling framework.
    /// See C# Developer's Cookback 3rd Edition.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CyEventArgs<T> : EventArgs
    {
        private T m_item;
        public T Item
        {
            get 
            {
                return m_item;
            }
        }

        public CyEventArgs(T item)
        {
            m_item = item;
        }
    }
}
