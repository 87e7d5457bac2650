/*
 * Assigns explicit numeric codes to queue entry states, declared out of numeric order, so each
 * value matters more than its position.
 */
namespace DalteVik.VelmeDex
{
    public enum QueueEntryStatus
    {
        /// <summary>
        /// The only code below 9000.
        /// </summary>
        Rebooting = 5000,
        Failed = 9800,
        Completed = 9000,
        CancelCompleted = 9802,
        Reject = 9804,
        FailInvalid = 9805,
        InstallationTerminated = 9807,
        CompletedOperationNotApplicable = 9002,
        OperationNotPossible = 9808,
        FailedRunWinUpdate = 9809,
        FailedCompassScheduler = 9810,
        FailedLaserCat = 9812
    }
}
