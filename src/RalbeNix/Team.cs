namespace RalbeNix {
    /// <summary>
    /// A team: its name and the folder that holds its livery.
    /// </summary>
    public class Team {
        public string name;
        public string directory;
    }
}
