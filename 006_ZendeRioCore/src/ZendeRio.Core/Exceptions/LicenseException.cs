/*
 * Plain exception subtype for license errors that carries only a message.
 */
using System;

namespace ZendeRio.Core.Exceptions;

public class LicenseException : Exception
{
    public LicenseException(string message) : base(message) { }
}
