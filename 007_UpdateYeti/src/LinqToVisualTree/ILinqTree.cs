using System.Collections.Generic;

namespace LinqToVisualTree
{
    /// <summary>
    /// Interface containing members required to implement
    /// an element tree representation.
    /// </summary>
    /// <typeparam name="T">The type of UI element.</typeparam>
    public interface ILinqTree<T>
    {
        /// <summary>
        /// Gets the element's ILinqElementTree items.
        /// </summary>
        /// <returns>This element's child elements.</returns>
        IEnumerable<T> Children();

        /// <summary>
        /// Gets the parent element.
        /// </summary>
        T Parent { get; }
    }
}
