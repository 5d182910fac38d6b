/*
 * Outcomes of an integration run; a default-initialized value is NoError, the zero member.
 */
namespace RalmeTor.Core.Monitoring
{
    public enum IntegrationResultType
    {
        NoError,
        ConstraintSolverError,
        UnknownError,
        LuFactorisationError,
        VelocityMonitorAlarm,
        MaxSolverIterationsReached,
    }
}
