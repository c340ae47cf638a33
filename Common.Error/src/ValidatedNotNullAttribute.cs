/*
 * Declares an empty, sealed marker attribute with no members or arguments.
 */
using System;

namespace Common.Error
{
    public sealed class ValidatedNotNullAttribute : Attribute { }
}
