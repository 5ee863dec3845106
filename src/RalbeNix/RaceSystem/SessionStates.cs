/*
 * Names the three phases of a race session.
 */
namespace RalbeNix.RaceSystem {
    public enum SessionStates {
        Milling,
        Running,
        Finished
    }
}
