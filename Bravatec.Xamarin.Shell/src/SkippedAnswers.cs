/*
 * Plain data record pairing a question id, the skipped question's id and the chosen answer text.
 */
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SkippedAnswers
    {
        public int QuestionId { get; set; }
        public int SkippedQuestionId { get; set; }
        public string ChosenAnswer { get; set; }
       
    }
}
