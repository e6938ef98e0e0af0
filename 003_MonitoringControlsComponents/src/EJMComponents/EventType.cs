/*
 * Names four event kinds: a job and a step kind per prefix.
 */
namespace MonitoringControls.Components.EJMComponents
{
   public enum EventType
   {
      PACEJOB,
      PACESTEP,
      STARJOB,
      STARSTEP
   }
}
