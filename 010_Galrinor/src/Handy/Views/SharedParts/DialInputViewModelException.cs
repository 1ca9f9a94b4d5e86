/*
 * Carries the localized call-failure message that CallAsync throws when toasts are off.
 */
using System;

namespace Galrinor.Handy.Views.SharedParts
{
    public class DialInputViewModelException : Exception
    {
        public DialInputViewModelException(string message) : base(message) { }
    }
}
