/*
 * Internal exception type whose only constructor passes a caller-supplied message straight to
 * Exception.
 */
using System;

namespace Alpaca
{
    internal class DeviceNotFoundException : Exception
    {
        internal DeviceNotFoundException(string message) : base(message) { }
    }
}
