namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Whether a course has an online certificate.
    /// </summary>
    public class CheckCourseHasOnlineCertificateResult
    {
        /// <summary>1 when it has one.</summary>
        public int HasOnlineCertificate { get; set; }
    }
}
