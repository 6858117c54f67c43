using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The date picker of the forms (incidents, surveys, appraisals, task sheets). Its Date is
    /// the <see cref="DatePicker"/>'s DateTime: the screens read it with Date.ToString(format)
    /// and set it from DateTime values.
    /// </summary>
    public class DatePickerExtended : DatePicker
    {
    }
}
