using DalteVik.Helper;

namespace DalteVik.VelmeDex
{
    public interface IZZLog
    {
        /// <summary>
        /// Store the passed in parameter into the audit log table.
        /// </summary>
        /// <param name="logLine"></param>
        void AuditLog(string logLine);

        /// <summary>
        /// Store the passed in parameter into the error log table.
        /// </summary>
        /// <param name="logLine"></param>
        void ErrorLog(string logLine);

    }
}
