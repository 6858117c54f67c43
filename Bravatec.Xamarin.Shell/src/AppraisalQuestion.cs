using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    //Class that represents an question on any appraisal
    public class AppraisalQuestion : Grid
    {
        /// <summary>
        /// Stored from the constructor and not read anywhere in this class.
        /// </summary>
        private DataManager DataManager;
        AppraisalQuestion aq_QuestionData;
        internal AppraisalQuestion QuestionData
        {
            get { return aq_QuestionData; }
            set { aq_QuestionData = value; }
        }

        /// <summary>
        /// Creates a new instance of the AppraisalQuestion class
        /// </summary>
        /// <param name="dataManager"></param>
        /// <param name="QuestionData"></param>
        public AppraisalQuestion(DataManager dataManager, AppraisalQuestion QuestionData)
        {
            DataManager = dataManager;
            aq_QuestionData = QuestionData;
        }
    }
}
