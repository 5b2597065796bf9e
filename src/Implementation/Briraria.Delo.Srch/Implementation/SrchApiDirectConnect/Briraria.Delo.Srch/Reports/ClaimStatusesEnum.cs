/*
 * Claim statuses with implicit values 0 to 3, from Scheduled to Completed.
 */
namespace Briraria.Delo.Srch.Reports;

public enum ClaimStatusesEnum
{
    Scheduled,
    InProgress,
    CompletedWithError,
    Completed
}
