/*
 * Holds the outcome of importing one row: the row itself, a success flag, a message, any exception
 * and an extra context object.
 */
using System;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class ImportItemResult<T>
    {
        internal bool IsVerified { get; set; } = true;

        public ImportItemResult(T t)
        {
            Row = t;
        }

        public T Row { get; private set; }

        public bool IsSuccess { get; set; }

        internal bool IsNullMain { get; set; }

        public string Message { get; set; }

        public Exception Ex { get; set; }

        public object ObjCxt { get; set; }
    }
}
