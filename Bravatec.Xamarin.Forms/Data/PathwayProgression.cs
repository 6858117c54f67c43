namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A stage of progression on a pathway folder.
    /// </summary>
    public class PathwayProgression
    {
        /// <summary>Active.</summary>
        public bool Active { get; set; }

        /// <summary>Icon id.</summary>
        public int? Icon_Id { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Information.</summary>
        public string Information { get; set; }
    }
}
