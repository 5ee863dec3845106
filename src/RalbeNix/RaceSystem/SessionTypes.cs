namespace RalbeNix.RaceSystem {
    /// <summary>
    /// Session kinds; they travel as their int values, so the order must stay.
    /// </summary>
    public enum SessionTypes {
        Practice,
        Qualifying,
        Race,
        FreePractice
    }
}
