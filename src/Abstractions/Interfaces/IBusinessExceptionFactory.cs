using System;

namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// Business exception factory interface
    /// </summary>
    public interface IBusinessExceptionFactory
    {
        /// <summary>
        /// New exception
        /// </summary>
        /// <param name="msg"> error message </param>
        /// <returns></returns>
        Exception NewBusinessException(string msg);

        /// <summary>
        /// New exception
        /// </summary>
        /// <param name="msg"> error message </param>
        /// <param name="ex"> inner exception </param>
        /// <returns></returns>
        Exception NewBusinessException(string msg, Exception ex);
    }

}
