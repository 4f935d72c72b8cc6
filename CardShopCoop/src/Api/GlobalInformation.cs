using System;

namespace CardShopCoop.Api
{
    /// <summary>
    /// Assigning null to Value removes the stored entry rather than storing null, so reading it
    /// afterwards follows the no-value path.
    /// </summary>
    public static class Global<T>
        where T : class
    {
        public static T Value
        {
            get { return CoopApi.GetGlobalInformation<T>(); }
            set
            {
                if (value == null)
                {
                    CoopApi.RemoveGlobalInformation<T>();
                    return;
                }

                CoopApi.SetGlobalInformation<T>(value);
            }
        }

        /// <summary>
        /// Applies a transformation and publishes the returned value. This is not an
        /// atomic test-and-set.
        /// </summary>
        public static T Mutate(Func<T, T> update)
        {
            if (update == null) throw new ArgumentNullException("update");

            // If update returns null, the Value setter removes the entry instead of storing null.
            T next = update(Value);
            Value = next;
            return next;
        }
    }
}
