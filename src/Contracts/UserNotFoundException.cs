/*
 * Exception with no members of its own; the tests expect it when the configured credentials are
 * rejected.
 */
using System;

namespace ValbeLio.License.Contracts.Exceptions
{
    public class UserNotFoundException : Exception
    {
    }
}
