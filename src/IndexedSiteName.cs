namespace elleFen
{
    /// <summary>
    /// A site's name with its 1-based number, for the home site list; ToString gives the number,
    /// which SetupDialog parses back.
    /// </summary>
    public class IndexedSiteName
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Index.ToString();
        }
    }
}
