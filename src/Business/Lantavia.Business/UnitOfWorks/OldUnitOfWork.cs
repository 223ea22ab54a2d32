/*
 * Holds an OldAppDbContext and takes ownership of it: disposing the unit of work also disposes
 * that context.
 */
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Core.OldModel
{
    public class OldUnitOfWork : IOldUnitOfWork
    {
        public OldAppDbContext _context;

        public OldUnitOfWork(OldAppDbContext context)
        {
            _context =context;
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
