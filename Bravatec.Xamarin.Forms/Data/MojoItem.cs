namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// One row of the Mojo list.
    /// </summary>
    public class MojoItem
    {
        /// <summary>Assign id.</summary>
        public string AssignId { get; set; }

        /// <summary>Employee mu id.</summary>
        public string EmployeeMuId { get; set; }

        /// <summary>MU name.</summary>
        public string MUName { get; set; }

        /// <summary>Date complete.</summary>
        public string DateComplete { get; set; }

        /// <summary>Edited.</summary>
        public string Edited { get; set; }
    }
}
