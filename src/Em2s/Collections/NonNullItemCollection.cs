using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A <see cref="Collection{T}"/> that refuses <see langword="null"/> items.
    /// </summary>
    public class NonNullItemCollection<T> : Collection<T>
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="NonNullItemCollection{T}"/> class.
        /// </summary>
        public NonNullItemCollection()
        {
        }

        /// <summary>
        /// Inserts an item; throws <see cref="ArgumentNullException"/> when it is <see langword="null"/>.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Replaces an item; throws <see cref="ArgumentNullException"/> when it is <see langword="null"/>.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            base.SetItem(index, item);
        }
    }
}
