namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The school or college a learner belongs to.
    /// </summary>
    public class School
    {
        /// <summary>The institution's code, which names its online library.</summary>
        public string Institution { get; set; }
    }
}
