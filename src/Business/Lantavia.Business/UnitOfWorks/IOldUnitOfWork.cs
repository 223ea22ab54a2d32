/*
 * Declares an empty disposable unit-of-work contract with no members of its own.
 */
namespace Lantavia.Core.OldModel
{
    public interface IOldUnitOfWork : IDisposable
    {
    }
}
