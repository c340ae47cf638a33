/*
 * Declares a contract requiring a read-only Message string, which Exception already supplies.
 */
namespace Common.Error.Interfaces
{
    public interface IErrorException
    {
        string Message { get; }
    }
}
