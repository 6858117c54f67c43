namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Answer of the task sheet task create procedure.
    /// </summary>
    public class CreateTaskSheetTaskReturn
    {
    }
}
