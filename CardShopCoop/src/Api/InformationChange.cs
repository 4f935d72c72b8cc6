namespace CardShopCoop.Api
{
    /// <summary>
    /// Payload for information changes. Previous is null when no value existed.
    /// Removed is true when Current is null.
    /// </summary>
    public readonly struct InformationChange<T>
        where T : class
    {
        internal InformationChange(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }

        public T Current { get; }

        /// <summary>
        /// When Previous and Current are both null, the change reports Removed and IsFirstValue at
        /// the same time.
        /// </summary>
        public bool Removed { get { return Current == null; } }

        public bool IsFirstValue { get { return Previous == null; } }
    }
}
