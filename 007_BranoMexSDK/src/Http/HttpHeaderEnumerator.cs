/*
 * Wraps a dictionary enumerator so that enumeration yields only each entry's value, passing
 * movement and reset on to the wrapped enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace BranoMex.SDK.Http
{
	internal sealed class HttpHeaderEnumerator : IEnumerator
    {
        private readonly IEnumerator fParent;
        public HttpHeaderEnumerator(IEnumerator parent)
        {
            fParent = parent;
        }
        public void Reset()
        {
            fParent.Reset();
        }
        public object Current
        {
            // The cast requires the wrapped enumerator to yield DictionaryEntry items; any other
            // item type throws InvalidCastException.
            get { return ((DictionaryEntry)fParent.Current).Value; }
        }
        public bool MoveNext()
        {
            return fParent.MoveNext();
        }
    }
}
