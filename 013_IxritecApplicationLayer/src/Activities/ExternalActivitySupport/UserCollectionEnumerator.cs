/*
 * Enumerates users by position: it asks a supplied delegate for the user at the current index and
 * stops once the index reaches a count fixed at construction.
 */
namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class UserCollectionEnumerator : IEnumerator<IUser>
    {
        internal UserCollectionEnumerator(Func<int, IUser> getCurrentFunc, int count)
        {
            _getCurrentFunc = getCurrentFunc;
            _count = count;
        }

        private int _eunmeratorPosition = -1;
        private int _count;
        private readonly Func<int, IUser> _getCurrentFunc;

        /// <summary>
        /// Calls the delegate again on every read, so with a wrapping collection each read may
        /// return a new object; before the first MoveNext it passes -1.
        /// </summary>
        public IUser Current => _getCurrentFunc(_eunmeratorPosition);

        object IEnumerator.Current => Current;

        public void Dispose()
        {
            _eunmeratorPosition = -1;
        }

        public bool MoveNext()
        {
            _eunmeratorPosition++;
            // With a count of 2, successive calls return true, true, then false, as the position
            // moves through 0, 1 and 2.
            return _eunmeratorPosition < _count;
        }

        public void Reset()
        {
            _eunmeratorPosition = -1;
        }
    }
}
