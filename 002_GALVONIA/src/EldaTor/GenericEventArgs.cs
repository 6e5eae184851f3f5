/*
 * Wraps one value of any type as event arguments and offers a helper that raises an event carrying
 * such a value.
 */
using System;

namespace EldaTor
{
    class GenericEventArgs<T> : System.EventArgs
    {
        public T Args;
        public GenericEventArgs(T args) {
            Args = args;
        }

        public override string ToString()
        {
            return Args.ToString();
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public static void Raise<Ty>(EventHandler<GenericEventArgs<Ty>> handler, object sender, Ty args)
        {
            if (handler != null)
                handler(sender, new GenericEventArgs<Ty>(args));
        }
    }
}
