namespace RalbeNix {
    /// <summary>
    /// A team: its name and the folder that holds its livery, relative to the data folder.
    /// </summary>
    public class Team {
        public string name;
        public string directory;
    }
}
